// Stand-in for the PriraTor host SDK: the host-side field set made from a definition and the user's mapped values.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
    public class FieldSet : IFieldSet
    {
        private readonly FieldSetDefinition _definition;
        private readonly FieldSet _root;
        private readonly string _path;
        private readonly List<TargetField> _fields = new List<TargetField>();
        private readonly List<FieldSet> _fieldSets = new List<FieldSet>();
        private bool _ignored;

        private FieldSet(string name, FieldSetDefinition definition, FieldSet root, string path)
        {
            Name = name;
            _definition = definition;
            _root = root ?? this;
            _path = path;

            foreach (var field in definition.AllFields)
            {
                _fields.Add(new TargetField(field.Name, field.DefaultValue, true));
            }

            foreach (var field_set in definition.AllFieldSets)
            {
                _fieldSets.Add(new FieldSet(field_set.Name, field_set, _root, SubPath(field_set.Name)));
            }
        }

        /// <summary>
        /// Makes the field set of a root definition with the mapped values; each key is a field path joined with '/'
        /// ("Invoice Number", "Line Items/Line Item 2/Description").
        /// </summary>
        public static FieldSet Create(FieldSetDefinition root, IEnumerable<KeyValuePair<string, string>> mapped_values)
        {
            var root_set = new FieldSet(root.Name, root, null, "");
            foreach (var mapped_value in mapped_values ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                var parts = mapped_value.Key.Split('/');
                var field_set = root_set;
                for (var i = 0; i < parts.Length - 1; i++)
                {
                    field_set = field_set.GetOrMakeFieldSet(parts[i]);
                }

                field_set.SetFieldValue(parts[parts.Length - 1], mapped_value.Value);
            }

            return root_set;
        }

        public string Name { get; }

        public IFieldSet Root
        {
            get
            {
                return _root;
            }
        }

        public IReadOnlyFieldDefinitionObject Definition
        {
            get
            {
                return _definition;
            }
        }

        /// <summary>
        /// True when marked so, or (except for the root) when neither its fields nor its sub-sets hold a value.
        /// </summary>
        public bool IsIgnored
        {
            get
            {
                if (_ignored)
                {
                    return true;
                }

                if (ReferenceEquals(_root, this))
                {
                    return false;
                }

                return !_fields.Any(i => !string.IsNullOrEmpty(i.Value)) && _fieldSets.All(i => i.IsIgnored);
            }
            set
            {
                _ignored = value;
            }
        }

        /// <summary>
        /// The mapped fields: the defined ones the user mapped or that have a default value, then the arbitrary ones.
        /// </summary>
        public IFieldsView<ITargetField> Fields
        {
            get
            {
                return new FieldsView<ITargetField>(_fields.Where(i => i.IsMapped || !string.IsNullOrEmpty(i.Value)), i => i.Name);
            }
        }

        public IFieldsView<ITargetField> BuiltinFields
        {
            get
            {
                return new FieldsView<ITargetField>(_fields.Where(i => i.IsBuiltin), i => i.Name);
            }
        }

        /// <summary>
        /// The defined sub-sets, then the instances made from templates.
        /// </summary>
        public IFieldsView<IFieldSet> FieldSets
        {
            get
            {
                return new FieldsView<IFieldSet>(_fieldSets, i => i.Name);
            }
        }

        /// <summary>
        /// Every sub-set comes from the definition (defined, or an instance of one of its templates), so this holds the same sets as FieldSets.
        /// </summary>
        public IFieldsView<IFieldSet> BuiltinFieldSets
        {
            get
            {
                return new FieldsView<IFieldSet>(_fieldSets, i => i.Name);
            }
        }

        public IFieldSet this[string field_set_name]
        {
            get
            {
                return _fieldSets.FirstOrDefault(i => i.Name == field_set_name);
            }
        }

        private string SubPath(string name)
        {
            return _path.Length == 0 ? name : _path + "/" + name;
        }

        private FieldSet GetOrMakeFieldSet(string name)
        {
            var field_set = _fieldSets.FirstOrDefault(i => i.Name == name);
            if (field_set != null)
            {
                return field_set;
            }

            // An instance is made from the template whose name it starts with, else from the only template.
            var templates = _definition.AllTemplates.ToList();
            var template = templates.Where(i => name.StartsWith(i.Name, StringComparison.Ordinal)).OrderByDescending(i => i.Name.Length).FirstOrDefault();
            if (template == null && templates.Count == 1)
            {
                template = templates[0];
            }

            if (template == null)
            {
                throw new ArgumentException("Field set '" + SubPath(name) + "' is not defined and no template of '" + DisplayPath() + "' makes it");
            }

            field_set = new FieldSet(name, template, _root, SubPath(name));
            _fieldSets.Add(field_set);
            return field_set;
        }

        private void SetFieldValue(string name, string value)
        {
            var field = _fields.FirstOrDefault(i => i.Name == name);
            if (field == null)
            {
                // A name the set doesn't define is kept when the root allows arbitrary names or the set defines no fields.
                if (!_root._definition.AllowArbitraryFieldNameEntry && _definition.AllFields.Any())
                {
                    throw new ArgumentException("Field '" + SubPath(name) + "' is not defined in '" + DisplayPath() + "' and arbitrary field names are not allowed");
                }

                field = new TargetField(name, value, false);
                _fields.Add(field);
            }

            field.Value = value;
            field.IsMapped = true;
        }

        private string DisplayPath()
        {
            return _path.Length == 0 ? "the root field set" : _path;
        }
    }

    internal class TargetField : ITargetField
    {
        public TargetField(string name, string value, bool is_builtin)
        {
            Name = name;
            Value = value;
            IsBuiltin = is_builtin;
        }

        public string Name { get; }

        public string Value { get; set; }

        public bool IsBuiltin { get; }

        public bool IsMapped { get; set; }
    }

    internal class FieldsView<T> : IFieldsView<T>
    {
        private readonly IEnumerable<T> _items;
        private readonly Func<T, string> _getName;

        public FieldsView(IEnumerable<T> items, Func<T, string> get_name)
        {
            _items = items;
            _getName = get_name;
        }

        public T this[string name]
        {
            get
            {
                return _items.FirstOrDefault(i => _getName(i) == name);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
