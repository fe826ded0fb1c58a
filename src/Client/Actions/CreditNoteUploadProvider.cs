/*
 * Defines a credit note upload action that turns a filled-in field set into a Xero credit note.
 * GetBuiltinUploadFields declares the header fields and a line item template with one starting
 * line. BrowseStaticFieldValue fills several of those fields from pick lists, most of them loaded
 * through the API client. UploadDocument builds a CreditNote with ParseCreditNoteFields and
 * ParseLineItemFields, uploads it, and then, if asked, attaches the document file to the saved
 * note's Id. The nested HeaderFields, LineFields and Templates constants are the names that tie
 * the definition, browsing and parsing steps together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Xero.Library;
using PriraTor.Connectors.Xero.Library.Model;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;

namespace PriraTor.Connectors.Xero.Client.Actions
{
    [ActionDescriptor("CreditNote", "Credit Note")]
    internal class CreditNoteUploadProvider : IUploadDocument
    {
        /// <summary>
        /// Type names offered to the field set definition; FIELD_TYPES below lists all six and is
        /// handed to the header set, the line set, the template and the tracking set as their
        /// available types.
        /// </summary>
        private const string BOOLEAN_FIELD_TYPE = "Boolean";
        private const string CURRENCY_FIELD_TYPE = "Currency";
        private const string DATE_FIELD_TYPE = "Date";
        private const string DECIMAL_FIELD_TYPE = "Decimal";
        private const string GUID_FIELD_TYPE = "Guid";
        private const string STRING_FIELD_TYPE = "String";

        /// <summary>
        /// Used on every browse and upload call to build a fresh API client from the connection
        /// settings.
        /// </summary>
        private Connector _connector;
        /// <summary>
        /// Single-element arrays passed to AddField limit a field to exactly one allowed type.
        /// </summary>
        private readonly string[] BOOLEAN_FIELD_TYPES = { BOOLEAN_FIELD_TYPE };
        private readonly string[] CURRENCY_FIELD_TYPES = { CURRENCY_FIELD_TYPE };
        private readonly string[] DATE_FIELD_TYPES = { DATE_FIELD_TYPE };
        private readonly string[] DECIMAL_FIELD_TYPES = { DECIMAL_FIELD_TYPE };
        private readonly string[] GUID_FIELD_TYPES = { GUID_FIELD_TYPE };
        private readonly string[] STRING_FIELD_TYPES = { STRING_FIELD_TYPE };
        private readonly string[] FIELD_TYPES = { STRING_FIELD_TYPE, BOOLEAN_FIELD_TYPE, CURRENCY_FIELD_TYPE, DATE_FIELD_TYPE, DECIMAL_FIELD_TYPE, GUID_FIELD_TYPE };


        internal CreditNoteUploadProvider(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// Adds no setting definitions and always reports true.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            return true;
        }

        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            // With arbitrary names turned off, only the fields added below can be named in the
            // header set.
            upload_field_set.AllowArbitraryFieldNameEntry = false;
            upload_field_set.AvailableFieldTypes = FIELD_TYPES;

            // Type and Status Code are the only header fields marked ValueRequiredTypes.Always,
            // and they get the defaults ACCPAYCREDIT and SUBMITTED; the picker lists in
            // BrowseStaticFieldValue offer the accepted alternatives.
            upload_field_set.AddField(HeaderFields.Type, "ACCPAYCREDIT", true, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Always, true);
            upload_field_set.AddField(HeaderFields.StatusCode, "SUBMITTED", true, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Always, true);
            upload_field_set.AddField(HeaderFields.ContactId, "", false, GUID_FIELD_TYPES, GUID_FIELD_TYPE, 0, 38, ValueRequiredTypes.Never, true);
            upload_field_set.AddField(HeaderFields.CurrencyCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, true);
            upload_field_set.AddField(HeaderFields.CurrencyRate, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(HeaderFields.Number, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(HeaderFields.Reference, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(HeaderFields.Date, "", false, DATE_FIELD_TYPES, DATE_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(HeaderFields.IsTaxInclusive, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            // Defaults to "Yes", and UploadDocument reads this value with
            // StringConverter.ConvertToBoolean to decide whether to attach the source file.
            upload_field_set.AddField(HeaderFields.AttachDocument, "Yes", true, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);

            // Holds the credit note lines as child field sets and is required;
            // ParseCreditNoteFields looks it up by this same name.
            IFieldSetDefinition line_item_set = upload_field_set.AddFieldSet(HeaderFields.LineItems, FIELD_TYPES, true, ValueRequiredTypes.Always);

            // Each line is derived from this template, and ParseCreditNoteFields skips any child
            // set whose Definition.TemplateName is not Templates.LineItem.
            IFieldSetDefinition line_item = line_item_set.Templates.AddFieldSet(Templates.LineItem, FIELD_TYPES, true, ValueRequiredTypes.Never);

            line_item.AddField(LineFields.AccountCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, true);
            line_item.AddField(LineFields.Description, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            line_item.AddField(LineFields.Total, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            line_item.AddField(LineFields.TaxAmount, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            line_item.AddField(LineFields.TaxRate, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, true);
            line_item.AddField(LineFields.ItemCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, true);
            line_item.AddField(LineFields.Quantity, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            line_item.AddField(LineFields.UnitAmount, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);

            // Nested set whose field names become tracking category names and whose values become
            // options in ParseLineItemFields.
            line_item.AddFieldSet(LineFields.TrackingCategories, FIELD_TYPES, true, ValueRequiredTypes.Never);

            // Seeds one line named "Line Item 1"; the numeric suffix is what NaturalComparer sorts
            // on when lines are parsed.
            line_item_set.AddFieldSet(string.Format("{0} {1}", Templates.LineItem, 1), line_item, ValueRequiredTypes.Never);

            return ActionResult.Success;
        }

        /// <summary>
        /// Declares no custom fields; the built-in set is the whole definition.
        /// </summary>
        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            return ActionResult.Success;
        }

        /// <summary>
        /// The API client is created before the field name is examined, so a failed connection
        /// returns Failure even for the Type and Status lists, which need no API data.
        /// </summary>
        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            XeroClient api;
            if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out api))
            {
                return ActionResult.Failure;
            }

            // Header fields
            if (current_field_set == current_field_set.Root)
            {
                switch (field_name)
                {
                    case HeaderFields.Type:
                        var type_items = new List<string>();
                        type_items.Add("ACCPAYCREDIT");
                        type_items.Add("ACCRECCREDIT");
                        // This overload is given the current value and writes the chosen string
                        // straight back into field_value.
                        return context.FormTools.ShowChooseFromListForm("Select Invoice Type", "", type_items, field_value, out field_value, null, context.OwnerWindow);

                    case HeaderFields.StatusCode:
                        var status_items = new List<string>();
                        status_items.Add("DRAFT");
                        status_items.Add("SUBMITTED");
                        status_items.Add("AUTHORISED");
                        return context.FormTools.ShowChooseFromListForm("Select Status Code", "", status_items, field_value, out field_value, null, context.OwnerWindow);

                    case HeaderFields.ContactId:
                        // The picker returns indexes into the displayed names, so the same
                        // name-ordered sequence is indexed with ElementAt below; index 0 is the
                        // first name shown.
                        var contact_items = api.GetContacts().OrderBy(c => c.Name);
                        var contact_names = contact_items.Select(c => c.Name);

                        IEnumerable<int> contact_selected;
                        ActionResult contact_result = context.FormTools.ShowChooseFromListForm("Select Contact", "", contact_names, null, false, out contact_selected, null, context.OwnerWindow);
                        if (contact_result == ActionResult.Success)
                        {
                            var contact = contact_items.ElementAt(contact_selected.First());
                            // The "B" format writes the GUID in braces, and ParseCreditNoteFields
                            // turns it back into a Guid with StringConverter.ConvertToGuid.
                            field_value = contact.Id.ToString("B");
                        }
                        return contact_result;

                    case HeaderFields.CurrencyCode:
                        var currency_items = api.GetCurrencies().OrderBy(c => c.Code);
                        var currency_codes = currency_items.Select(c => c.Code);
                        return context.FormTools.ShowChooseFromListForm("Select Currency", "", currency_codes, field_value, out field_value, null, context.OwnerWindow);
                }
            }

            // Line fields
            else if (current_field_set.Definition.TemplateName == Templates.LineItem)
            {
                switch (field_name)
                {
                    case LineFields.AccountCode:
                        var account_items = api.GetAccounts().OrderBy(i => i.Code);
                        // The list shows "Code - Name", for example "200 - Sales", but only the
                        // code is stored in the field.
                        var account_list = account_items.Select(i => i.Code + " - " + i.Name);

                        IEnumerable<int> account_selected;
                        ActionResult account_result = context.FormTools.ShowChooseFromListForm("Select Account", "", account_list, null, false, out account_selected, null, context.OwnerWindow);
                        if (account_result == ActionResult.Success)
                        {
                            var account = account_items.ElementAt(account_selected.First());
                            field_value = account.Code;
                        }
                        return account_result;

                    case LineFields.ItemCode:
                        // Items are listed and sorted by description, but the stored value is the
                        // item code.
                        var item_items = api.GetItems().OrderBy(i => i.Description);
                        var item_names = item_items.Select(i => i.Description);

                        IEnumerable<int> item_selected;
                        ActionResult item_result = context.FormTools.ShowChooseFromListForm("Select Item", "", item_names, null, false, out item_selected, null, context.OwnerWindow);
                        if (item_result == ActionResult.Success)
                        {
                            var item = item_items.ElementAt(item_selected.First());
                            field_value = item.Code;
                        }
                        return item_result;

                    case LineFields.TaxRate:
                        // Tax rates are shown by name, but TaxType is stored because
                        // ParseLineItemFields copies this value into LineItem.TaxType.
                        var taxrate_items = api.GetTaxRates().OrderBy(i => i.Name);
                        var taxrate_names = taxrate_items.Select(i => i.Name);

                        IEnumerable<int> taxrate_selected;
                        ActionResult taxrate_result = context.FormTools.ShowChooseFromListForm("Select Tax Rate", "", taxrate_names, null, false, out taxrate_selected, null, context.OwnerWindow);
                        if (taxrate_result == ActionResult.Success)
                        {
                            var taxrate = taxrate_items.ElementAt(taxrate_selected.First());
                            field_value = taxrate.TaxType;
                        }
                        return taxrate_result;

                }
            }

            // Any other field, or a field set that is neither the root nor a line item, is left to
            // the caller.
            return ActionResult.Unhandled;
        }

        /// <summary>
        /// The order matters: the attachment needs the Id of the uploaded credit note, so it can
        /// only follow a successful upload. If the attachment fails, the credit note has already
        /// been created and the method still returns Failure.
        /// </summary>
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                XeroClient api;
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out api))
                {
                    return ActionResult.Failure;
                }

                // The attach flag is read straight from the header field; an empty value goes to
                // ConvertToBoolean as it is, with no default applied here.
                bool attach_file = StringConverter.ConvertToBoolean(upload_field_set.Fields[HeaderFields.AttachDocument].Value);
                var new_creditnote = ParseCreditNoteFields(context, upload_field_set);

                string error;
                // Passing by ref lets the call hand back a different CreditNote, and the Id used
                // for the attachment is read from whatever it holds afterwards.
                if (!api.UploadCreditNote(ref new_creditnote, out error))
                {
                    context.LogUserErrorMessage(error);
                    return ActionResult.Failure;
                }

                if (attach_file)
                {
                    if (!api.UploadAttachmentFile(AttachmentEndpointType.CreditNotes, new_creditnote.Id, document_path, out error))
                    {
                        context.LogUserErrorMessage(error);
                        return ActionResult.Failure;
                    }
                }
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception, from parsing as well as from the API, is logged in full, shown to
                // the user by its message and turned into Failure.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Field values are applied over fixed defaults, and empty values are skipped. So a blank
        /// Type stays AccountsPayable and a blank Status stays Draft, even though the field
        /// definition's own default status is SUBMITTED.
        /// </summary>
        private static CreditNote ParseCreditNoteFields(IContext context, IFieldSet field_set)
        {
            context.LogDebugMessage(LogLevel.Trace, "Parsing header fields");

            var new_creditnote = new CreditNote();
            new_creditnote.Type = CreditNoteType.AccountsPayable;
            new_creditnote.Status = InvoiceStatus.Draft;
            new_creditnote.LineItems = new List<LineItem>();
            foreach (ITargetField field in field_set.BuiltinFields)
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    switch (field.Name)
                    {
                        case HeaderFields.Type:
                            // ToEnum maps the stored names, such as ACCRECCREDIT from the Type
                            // picker, onto the API enum.
                            new_creditnote.Type = CreditNoteTypeNames.ToEnum(field.Value);
                            break;
                        case HeaderFields.StatusCode:
                            new_creditnote.Status = InvoiceStatusNames.ToEnum(field.Value);
                            break;
                        case HeaderFields.ContactId:
                            new_creditnote.Contact = new Contact { Id = StringConverter.ConvertToGuid(field.Value) };
                            break;
                        case HeaderFields.CurrencyCode:
                            new_creditnote.CurrencyCode = field.Value;
                            break;
                        case HeaderFields.CurrencyRate:
                            new_creditnote.CurrencyRate = StringConverter.ConvertToDecimal(field.Value);
                            break;
                        case HeaderFields.Number:
                            new_creditnote.Number = field.Value;
                            break;
                        case HeaderFields.Reference:
                            new_creditnote.Reference = field.Value;
                            break;
                        case HeaderFields.Date:
                            new_creditnote.Date = StringConverter.ConvertToDate(field.Value);
                            break;
                        case HeaderFields.IsTaxInclusive:
                            {
                                bool include_tax = StringConverter.ConvertToBoolean(field.Value);
                                // "Yes" gives Inclusive and "No" gives Exclusive; a blank field
                                // leaves LineAmountTypes at its default because empty values never
                                // reach this switch.
                                new_creditnote.LineAmountTypes = include_tax ? LineAmountType.Inclusive : LineAmountType.Exclusive;
                            }
                            break;
                    }
                }
            }

            context.LogDebugMessage(LogLevel.Trace, "Parsing invoice lines");

            // Natural ordering keeps lines in numeric order: "Line Item 2" sorts before "Line Item
            // 10", whereas plain string order would put 10 first.
            var line_field_sets = field_set.BuiltinFieldSets[HeaderFields.LineItems].FieldSets.OrderBy(i => i.Name, new NaturalComparer());
            foreach (IFieldSet line_field_set in line_field_sets)
            {
                // Ignored lines are dropped without a warning; lines not built from the template
                // are also dropped, but logged at Debug level so they are easier to spot.
                if (line_field_set.IsIgnored)
                {
                    context.LogDebugMessage(LogLevel.Trace, $"Skipping '{line_field_set.Name}', field set is ignored");
                    continue;
                }

                if (line_field_set.Definition.TemplateName != Templates.LineItem)
                {
                    context.LogDebugMessage(LogLevel.Debug, $"Skipping '{line_field_set.Name}', field set should be derived from template '{Templates.LineItem}'");
                    continue;
                }

                context.LogDebugMessage(LogLevel.Trace, $"Processing '{line_field_set.Name}'");
                LineItem line = ParseLineItemFields(context, line_field_set);
                new_creditnote.LineItems.Add(line);
            }

            return new_creditnote;
        }

        /// <summary>
        /// Builds one LineItem from a line set. Total is stored as LineAmount and Tax Rate as
        /// TaxType, and blank fields leave their properties unset.
        /// </summary>
        private static LineItem ParseLineItemFields(IContext context, IFieldSet field_set)
        {
            var line = new LineItem();

            foreach (ITargetField field in field_set.BuiltinFields)
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    switch (field.Name)
                    {
                        case LineFields.AccountCode:
                            line.AccountCode = field.Value;
                            break;
                        case LineFields.Description:
                            line.Description = field.Value;
                            break;
                        case LineFields.Total:
                            line.LineAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case LineFields.TaxAmount:
                            line.TaxAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case LineFields.TaxRate:
                            line.TaxType = field.Value;
                            break;
                        case LineFields.ItemCode:
                            line.ItemCode = field.Value;
                            break;
                        case LineFields.Quantity:
                            line.Quantity = StringConverter.ConvertToDecimal(field.Value);
                            break;
                        case LineFields.UnitAmount:
                            line.UnitAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                    }
                }
            }


            // The indexer is used to check whether the tracking set is ignored, and FieldSets to
            // read its fields; both look it up by the same name.
            if (!field_set[LineFields.TrackingCategories].IsIgnored)
            {
                foreach (ITargetField field in field_set.FieldSets[LineFields.TrackingCategories].Fields)
                {
                    // Categories with no option chosen are skipped, so a blank tracking field adds
                    // nothing.
                    if (string.IsNullOrEmpty(field.Value))
                    {
                        continue;
                    }

                    var tracking_category = new ItemTrackingCategory
                    {
                        Name = field.Name,
                        Option = field.Value
                    };

                    // Tracking is created only once the first category with a value is found, so a
                    // line with no tracking values keeps Tracking null.
                    if (line.Tracking == null)
                    {
                        line.Tracking = new ItemTracking();
                    }

                    context.LogDebugMessage(LogLevel.Trace, $"Adding tracking category '{tracking_category.Name}' option '{tracking_category.Option}'");
                    line.Tracking.Add(tracking_category);
                }
            }

            return line;
        }

        /// <summary>
        /// These names are used by the field definition, the browse switch and the parser alike;
        /// changing one changes all three at once.
        /// </summary>
        private static class HeaderFields
        {
            public const string AttachDocument = "Attach Document";
            public const string Type = "Credit Note Type";
            public const string ContactId = "Contact ID";
            public const string Date = "Date";
            public const string StatusCode = "Status Code";
            public const string IsTaxInclusive = "Is Tax Inclusive";
            public const string CurrencyCode = "Currency Code";
            public const string CurrencyRate = "Currency Rate";
            public const string Number = "Credit Note Number";
            public const string Reference = "Reference";
            public const string LineItems = "Line Items";
        }

        /// <summary>
        /// Names of the fields inside each line item template, matched in both
        /// BrowseStaticFieldValue and ParseLineItemFields.
        /// </summary>
        private static class LineFields
        {
            public const string AccountCode = "Account Code";
            public const string Description = "Description";
            public const string Total = "Total";
            public const string TaxAmount = "Tax Amount";
            public const string TaxRate = "Tax Rate";
            public const string ItemCode = "Item Code";
            public const string Quantity = "Quantity";
            public const string UnitAmount = "Unit Amount";
            public const string TrackingCategories = "Tracking Categories";
        }

        /// <summary>
        /// Templates.LineItem is both the template name checked during parsing and the prefix of
        /// generated line names such as "Line Item 1".
        /// </summary>
        private static class Templates
        {
            public const string LineItem = "Line Item";
        }
    }
}
