// Stand-in for the PriraTor host SDK: the upload field set interfaces (definition built by a connector, field set handed to it).

using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
    public enum ValueRequiredTypes
    {
        Always,
        FieldValid,
        Required,
        Optional,
        FromEmpty,
        None,
        NotRequired,
        Never
    }

    /// <summary>
    /// Where a connector defines its upload fields and field sets.
    /// </summary>
    public interface IFieldSetDefinition
    {
        bool AllowArbitraryFieldNameEntry { get; set; }

        string[] AvailableFieldTypes { get; set; }

        /// <summary>
        /// The templates that instance sets of this set are made from.
        /// </summary>
        IFieldSetDefinition Templates { get; }

        void AddField(string name, string default_value, bool optional, string[] available_field_types, string field_type,
            int min_size = 0, int max_size = 0, ValueRequiredTypes value_required = ValueRequiredTypes.None, bool use_with_search = false);

        IFieldSetDefinition AddFieldSet(string name, string[] available_field_types, bool considered_collection, ValueRequiredTypes value_required);

        /// <summary>
        /// Adds an instance of a template.
        /// </summary>
        IFieldSetDefinition AddFieldSet(string name, IFieldSetDefinition template, ValueRequiredTypes value_required);
    }

    public interface IReadOnlyFieldDefinitionObject
    {
        /// <summary>
        /// The template a set was made from (for a template, its own name); null otherwise.
        /// </summary>
        string TemplateName { get; }
    }

    /// <summary>
    /// A field set with the values mapped to its fields.
    /// </summary>
    public interface IFieldSet
    {
        string Name { get; }

        IFieldSet Root { get; }

        IReadOnlyFieldDefinitionObject Definition { get; }

        bool IsIgnored { get; }

        IFieldsView<ITargetField> Fields { get; }

        IFieldsView<ITargetField> BuiltinFields { get; }

        IFieldsView<IFieldSet> FieldSets { get; }

        IFieldsView<IFieldSet> BuiltinFieldSets { get; }

        IFieldSet this[string field_set_name] { get; }
    }

    public interface ITargetField
    {
        string Name { get; }

        string Value { get; }
    }

    public interface IFieldsView<T> : IEnumerable<T>
    {
        /// <summary>
        /// The item with the name, or null.
        /// </summary>
        T this[string name] { get; }
    }

    public interface ICustomFields
    {
    }

    public interface IDocumentReferenceCollection
    {
    }

    public interface IDocumentInfo
    {
    }
}
