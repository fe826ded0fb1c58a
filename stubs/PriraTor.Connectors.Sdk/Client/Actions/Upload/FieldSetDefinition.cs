// Stand-in for the PriraTor host SDK: the host-side field set definition that a connector's GetBuiltinUploadFields fills.

using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
    public class FieldSetDefinition : IFieldSetDefinition, IReadOnlyFieldDefinitionObject
    {
        private readonly List<FieldDefinition> _fields = new List<FieldDefinition>();
        private readonly List<FieldSetDefinition> _fieldSets = new List<FieldSetDefinition>();
        private readonly FieldSetDefinition _template;
        private readonly bool _holdsTemplates;
        private FieldSetDefinition _templates;

        /// <summary>
        /// Creates a root definition.
        /// </summary>
        public FieldSetDefinition()
            : this("", null, null, false)
        {
        }

        private FieldSetDefinition(string name, string template_name, FieldSetDefinition template, bool holds_templates)
        {
            Name = name;
            TemplateName = template_name;
            _template = template;
            _holdsTemplates = holds_templates;
        }

        public string Name { get; }

        public string TemplateName { get; }

        public bool AllowArbitraryFieldNameEntry { get; set; }

        public string[] AvailableFieldTypes { get; set; }

        public bool ConsideredCollection { get; private set; }

        public ValueRequiredTypes ValueRequired { get; private set; }

        public IFieldSetDefinition Templates
        {
            get
            {
                if (_templates == null)
                {
                    _templates = new FieldSetDefinition("", null, null, true);
                }

                return _templates;
            }
        }

        /// <summary>
        /// The fields of the set: its template's, then its own.
        /// </summary>
        internal IEnumerable<FieldDefinition> AllFields
        {
            get
            {
                return (_template == null ? Enumerable.Empty<FieldDefinition>() : _template.AllFields).Concat(_fields);
            }
        }

        internal IEnumerable<FieldSetDefinition> AllFieldSets
        {
            get
            {
                return (_template == null ? Enumerable.Empty<FieldSetDefinition>() : _template.AllFieldSets).Concat(_fieldSets);
            }
        }

        internal IEnumerable<FieldSetDefinition> AllTemplates
        {
            get
            {
                var own = _templates == null ? Enumerable.Empty<FieldSetDefinition>() : _templates._fieldSets;
                return (_template == null ? Enumerable.Empty<FieldSetDefinition>() : _template.AllTemplates).Concat(own);
            }
        }

        public void AddField(string name, string default_value, bool optional, string[] available_field_types, string field_type,
            int min_size = 0, int max_size = 0, ValueRequiredTypes value_required = ValueRequiredTypes.None, bool use_with_search = false)
        {
            _fields.Add(new FieldDefinition
            {
                Name = name,
                DefaultValue = default_value,
                Optional = optional,
                AvailableFieldTypes = available_field_types,
                FieldType = field_type,
                MinSize = min_size,
                MaxSize = max_size,
                ValueRequired = value_required,
                UseWithSearch = use_with_search
            });
        }

        public IFieldSetDefinition AddFieldSet(string name, string[] available_field_types, bool considered_collection, ValueRequiredTypes value_required)
        {
            // A set added to Templates is a template: it carries its own name as its template name.
            var field_set = new FieldSetDefinition(name, _holdsTemplates ? name : null, null, false)
            {
                AvailableFieldTypes = available_field_types,
                ConsideredCollection = considered_collection,
                ValueRequired = value_required
            };
            _fieldSets.Add(field_set);
            return field_set;
        }

        public IFieldSetDefinition AddFieldSet(string name, IFieldSetDefinition template, ValueRequiredTypes value_required)
        {
            var template_definition = (FieldSetDefinition)template;
            var field_set = new FieldSetDefinition(name, template_definition.Name, template_definition, false)
            {
                AvailableFieldTypes = template_definition.AvailableFieldTypes,
                ConsideredCollection = template_definition.ConsideredCollection,
                ValueRequired = value_required
            };
            _fieldSets.Add(field_set);
            return field_set;
        }
    }

    internal class FieldDefinition
    {
        public string Name { get; set; }

        public string DefaultValue { get; set; }

        public bool Optional { get; set; }

        public string[] AvailableFieldTypes { get; set; }

        public string FieldType { get; set; }

        public int MinSize { get; set; }

        public int MaxSize { get; set; }

        public ValueRequiredTypes ValueRequired { get; set; }

        public bool UseWithSearch { get; set; }
    }
}
