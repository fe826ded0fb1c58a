// Stand-in for the PriraTor host SDK: the action interfaces a connector implements (browse, validation, upload).

using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    public enum KfiFieldTypes
    {
        Text,
        List
    }

    public interface IConnectorAction
    {
        /// <summary>
        /// Defines the action's settings.
        /// </summary>
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
    }

    /// <summary>
    /// Fills a capture form field by browsing or looking up values.
    /// </summary>
    public interface IKfiBrowse : IConnectorAction
    {
        ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);

        ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);

        ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);

        ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
    }

    /// <summary>
    /// Validates the values a user entered.
    /// </summary>
    public interface IValidation : IConnectorAction
    {
        ActionResult ValidateValues(IContext context, ISettings connection_settings, ISettings validation_settings, IEnumerable<string> values_to_validate,
            IList<string> validation_errors, out bool is_valid);
    }

    /// <summary>
    /// Uploads a document with the values mapped to its upload fields.
    /// </summary>
    public interface IUploadDocument : IConnectorAction
    {
        ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set);

        ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set,
            ICustomFields custom_fields);

        ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set,
            string field_name, ref string field_value);

        ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set,
            string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
    }
}
