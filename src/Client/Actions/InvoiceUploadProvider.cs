/*
 * Defines a Xero invoice as an upload target and carries out the upload. GetBuiltinUploadFields
 * declares the field tree the user maps: header fields, a Line Items collection and a Payments
 * collection, each built from a template. BrowseStaticFieldValue fills some of those fields from
 * pick lists loaded live from Xero. The Parse methods later turn the filled field set into
 * Invoice, LineItem and Payment objects. All three stages match fields by the same name strings.
 * UploadDocument either attaches the document to an existing invoice, or creates a new invoice,
 * optionally attaches the document to it, and then posts each parsed payment against the new
 * invoice's Id.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Xero.Library;
using PriraTor.Connectors.Xero.Library.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Types;
using Xero.Api.Core.Model.Status;
using ItemTrackingCategory = Xero.Api.Core.Model.ItemTrackingCategory;
using static PriraTor.Connectors.Sdk.Common.StringConverter;

namespace PriraTor.Connectors.Xero.Client.Actions
{
    /// <summary>
    /// Upload action for Xero invoices. Its only state is the connector given to the constructor,
    /// and each method that calls Xero builds its own XeroClient from that connector.
    /// </summary>
    [ActionDescriptor("Invoice", "Invoice")]
    internal class InvoiceUploadProvider : IUploadDocument
    {
        // In this implementation, a Xero invoice is uploaded.

        private static class HeaderFields
        {
            /// <summary>
            /// Each string is both the field name shown in the upload field set and the key that
            /// BrowseStaticFieldValue and ParseInvoiceFields switch on. Renaming a constant here
            /// keeps them in step, but a literal typed elsewhere would not follow.
            /// </summary>
            public const string AttachDocument = "Attach Document";
            /// <summary>
            /// Holds the Guid of an invoice already in Xero. When it has a value, UploadDocument
            /// only attaches the file to that invoice and does not read any other field.
            /// </summary>
            public const string AttachDocumentToInvoice = "Attach Document To Invoice";
            /// <summary>
            /// The contact browser writes this in braced Guid form, which is why the field allows
            /// up to 38 characters.
            /// </summary>
            public const string ContactId = "Contact ID";
            public const string CurrencyCode = "Currency Code";
            public const string CurrencyRate = "Currency Rate";
            public const string InvoiceNumber = "Invoice Number";
            public const string Reference = "Reference";
            public const string InvoiceDate = "Invoice Date";
            public const string DueDate = "Due Date";
            public const string NetTotal = "Net Total";
            public const string TaxTotal = "Tax Total";
            public const string GrossTotal = "Gross Total";
            /// <summary>
            /// Mapped to LineAmountType Inclusive or Exclusive. When the value is empty the invoice
            /// keeps its Inclusive default.
            /// </summary>
            public const string IsTaxInclusive = "Is Tax Inclusive";
            /// <summary>
            /// If the mapped value ends up empty, ParseInvoiceFields leaves the status as Draft,
            /// even though the field's initial text is SUBMITTED.
            /// </summary>
            public const string StatusCode = "Status Code";
            public const string InvoiceType = "Invoice Type";
            /// <summary>
            /// Name of the collection field set that holds one child set per invoice line. The
            /// child sets are ordered by name before parsing.
            /// </summary>
            public const string LineItems = "Line Items";
            /// <summary>
            /// Collection field set whose child sets each become a Payment. Payments are posted
            /// only after the invoice has been created.
            /// </summary>
            public const string Payments = "Payments";
        }

        private static class LineFields
        {
            /// <summary>
            /// Line-item field names. ParseLineItemFields and the line branch of
            /// BrowseStaticFieldValue both match on them.
            /// </summary>
            public const string AccountCode = "Account Code";
            public const string Description = "Description";
            public const string Total = "Total";
            public const string TaxAmount = "Tax Amount";
            /// <summary>
            /// Carries a tax type code, not a percentage: the browser stores TaxRate.TaxType and
            /// the parser copies the value into LineItem.TaxType.
            /// </summary>
            public const string TaxRate = "Tax Rate";
            public const string ItemCode = "Item Code";
            public const string Quantity = "Quantity";
            public const string UnitAmount = "Unit Amount";
            /// <summary>
            /// Names a nested field set whose user-added fields become tracking categories, with
            /// the field name as the category and the field value as the option.
            /// </summary>
            public const string TrackingCategories = "Tracking Categories";
        }

        /// <summary>
        /// AccountCode has the same text as the line field of that name, but it lives in a
        /// different field set, so the two lookups never meet.
        /// </summary>
        private static class PaymentFields
        {
            public const string AccountCode = "Account Code";
            /// <summary>
            /// Account Code, Account Id, or both fill the same Payment.Account object.
            /// </summary>
            public const string AccountId = "Account Id";
            public const string Date = "Date";
            public const string CurrencyRate = "Currency Rate";
            public const string Amount = "Amount";
            public const string Reference = "Reference";
            public const string IsReconciled = "Is Reconciled";
            /// <summary>
            /// Only AUTHORISED and DELETED, in any letter case, are recognised. Any other text
            /// leaves the payment status untouched.
            /// </summary>
            public const string Status = "Status";
        }

        /// <summary>
        /// A child field set is treated as a line or a payment only when its definition's
        /// TemplateName equals one of these names. Other child sets are skipped.
        /// </summary>
        private static class Templates
        {
            public const string LineItem = "Line Item";
            public const string Payment = "Payment";
        }

        /// <summary>
        /// Names of the field types offered to the field set. They become the entries of the arrays
        /// below.
        /// </summary>
        private const string BOOLEAN_FIELD_TYPE = "Boolean";
        private const string CURRENCY_FIELD_TYPE = "Currency";
        private const string DATE_FIELD_TYPE = "Date";
        private const string DECIMAL_FIELD_TYPE = "Decimal";
        private const string GUID_FIELD_TYPE = "Guid";
        private const string STRING_FIELD_TYPE = "String";

        /// <summary>
        /// Each single-element array limits one field to one type. FIELD_TYPES lets the collection
        /// sets, and any arbitrarily named field, use any of the six types.
        /// </summary>
        private string[] BOOLEAN_FIELD_TYPES = new string[] { BOOLEAN_FIELD_TYPE };
        private string[] CURRENCY_FIELD_TYPES = new string[] { CURRENCY_FIELD_TYPE };
        private string[] DATE_FIELD_TYPES = new string[] { DATE_FIELD_TYPE };
        private string[] DECIMAL_FIELD_TYPES = new string[] { DECIMAL_FIELD_TYPE };
        private string[] GUID_FIELD_TYPES = new string[] { GUID_FIELD_TYPE };
        private string[] STRING_FIELD_TYPES = new string[] { STRING_FIELD_TYPE };
        private string[] FIELD_TYPES = new string[] { STRING_FIELD_TYPE, BOOLEAN_FIELD_TYPE, CURRENCY_FIELD_TYPE, DATE_FIELD_TYPE, DECIMAL_FIELD_TYPE, GUID_FIELD_TYPE };

        /// <summary>
        /// Set once in the constructor and used to build a XeroClient for each call.
        /// </summary>
        private Connector _connector;

        /// <summary>
        /// Keeps the connector so later calls can create API clients with the connection settings
        /// they are given.
        /// </summary>
        internal InvoiceUploadProvider(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// Declares no connector-specific settings and returns true.
        /// </summary>
        public bool SettingDefinitions(
            IContext context,
            ISettings setting_definitions)
        {
            return true;
        }

        /// <summary>
        /// Builds the field tree in one pass: header fields on the root, then Line Items and
        /// Payments collections. Each collection gets a template holding its fields plus a first
        /// instance made from that template.
        /// </summary>
        public ActionResult GetBuiltinUploadFields(
            IContext context,
            ISettings connection_settings,
            ISettings upload_settings,
            IFieldSetDefinition upload_field_set)
        {
            // Arbitrary names let a user add tracking category fields, since the Tracking
            // Categories set below declares none of its own.
            upload_field_set.AllowArbitraryFieldNameEntry = true;
            upload_field_set.AvailableFieldTypes = FIELD_TYPES;

            // Header fields
            upload_field_set.AddField(HeaderFields.InvoiceType, "ACCPAY", optional: true, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.Always, use_with_search: true);
            // ACCPAY and SUBMITTED are only the fields' initial text. If the user clears them,
            // ParseInvoiceFields falls back to AccountsPayable and Draft.
            upload_field_set.AddField(HeaderFields.StatusCode, "SUBMITTED", optional: true, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.Always, use_with_search: true);
            // A max_size of 38 fits a Guid in braced form: 32 hex digits, plus 4 hyphens, plus 2
            // braces. That is the form the contact browser writes.
            upload_field_set.AddField(HeaderFields.ContactId, "", optional: false, available_field_types: GUID_FIELD_TYPES, field_type: GUID_FIELD_TYPE, min_size: 0, max_size: 38, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            upload_field_set.AddField(HeaderFields.CurrencyCode, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            upload_field_set.AddField(HeaderFields.CurrencyRate, "", optional: false, available_field_types: DECIMAL_FIELD_TYPES, field_type: DECIMAL_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.InvoiceNumber, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.Reference, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.InvoiceDate, "", optional: false, available_field_types: DATE_FIELD_TYPES, field_type: DATE_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.DueDate, "", optional: false, available_field_types: DATE_FIELD_TYPES, field_type: DATE_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.NetTotal, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.TaxTotal, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.GrossTotal, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            upload_field_set.AddField(HeaderFields.IsTaxInclusive, "", optional: false, available_field_types: BOOLEAN_FIELD_TYPES, field_type: BOOLEAN_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            // Defaults to Yes, so a newly created invoice gets the document attached unless the
            // user changes this field.
            upload_field_set.AddField(HeaderFields.AttachDocument, "Yes", optional: true, available_field_types: BOOLEAN_FIELD_TYPES, field_type: BOOLEAN_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            // Same 38-character limit as Contact ID. UploadDocument reads the text with
            // ConvertToGuid.
            upload_field_set.AddField(HeaderFields.AttachDocumentToInvoice, "", optional: false, available_field_types: GUID_FIELD_TYPES, field_type: GUID_FIELD_TYPE, min_size: 0, max_size: 38, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);

            // Line field set
            var line_item_set = upload_field_set.AddFieldSet(HeaderFields.LineItems, available_field_types: FIELD_TYPES, considered_collection: true, value_required: ValueRequiredTypes.Always);
            // The line fields go on the template, not on Line Items itself. Instances made from
            // the template carry them, and the parser skips child sets whose TemplateName differs.
            var line_item = line_item_set.Templates.AddFieldSet(Templates.LineItem, available_field_types: FIELD_TYPES, considered_collection: true, value_required: ValueRequiredTypes.FieldValid);
            line_item.AddField(LineFields.AccountCode, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            line_item.AddField(LineFields.Description, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            line_item.AddField(LineFields.Total, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            line_item.AddField(LineFields.TaxAmount, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            line_item.AddField(LineFields.TaxRate, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            line_item.AddField(LineFields.ItemCode, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            line_item.AddField(LineFields.Quantity, "", optional: false, available_field_types: DECIMAL_FIELD_TYPES, field_type: DECIMAL_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            line_item.AddField(LineFields.UnitAmount, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            // Declared without fields; its contents are the arbitrary names the user adds, which
            // ParseLineItemFields reads back through Fields.
            line_item.AddFieldSet(LineFields.TrackingCategories, available_field_types: FIELD_TYPES, considered_collection: true, value_required: ValueRequiredTypes.FieldValid);
            // Create a fake instance of the base field set, imagine that it doesn't have any values, yet
            line_item_set.AddFieldSet($"{Templates.LineItem} 1", line_item, value_required: ValueRequiredTypes.FieldValid);

            // Payment fields
            var payment_set = upload_field_set.AddFieldSet(HeaderFields.Payments, FIELD_TYPES, true, ValueRequiredTypes.FieldValid);
            // The payment template holds the fields added below, and the first instance, Payment
            // 1, is created from it once they are in place.
            var payment = payment_set.Templates.AddFieldSet(Templates.Payment, FIELD_TYPES, true, ValueRequiredTypes.FieldValid);
            payment.AddField(PaymentFields.AccountCode, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            // A Guid field. The account browser writes it in the plain hyphenated 36-character
            // form, unlike the braced contact Id.
            payment.AddField(PaymentFields.AccountId, "", optional: false, available_field_types: GUID_FIELD_TYPES, field_type: GUID_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            payment.AddField(PaymentFields.Amount, "", optional: false, available_field_types: CURRENCY_FIELD_TYPES, field_type: CURRENCY_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            payment.AddField(PaymentFields.CurrencyRate, "", optional: false, available_field_types: DECIMAL_FIELD_TYPES, field_type: DECIMAL_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            payment.AddField(PaymentFields.Date, "", optional: false, available_field_types: DATE_FIELD_TYPES, field_type: DATE_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            payment.AddField(PaymentFields.IsReconciled, "", optional: false, available_field_types: BOOLEAN_FIELD_TYPES, field_type: BOOLEAN_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: true);
            payment.AddField(PaymentFields.Reference, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            payment.AddField(PaymentFields.Status, "", optional: false, available_field_types: STRING_FIELD_TYPES, field_type: STRING_FIELD_TYPE, value_required: ValueRequiredTypes.FieldValid, use_with_search: false);
            // Create a fake instance of the base field set, imagine that it doesn't have any values, yet
            payment_set.AddFieldSet($"{Templates.Payment} 1", payment, value_required: ValueRequiredTypes.FieldValid);

            return ActionResult.Success;
        }

        /// <summary>
        /// Adds no custom fields and returns Success.
        /// </summary>
        public ActionResult GetCustomUploadFields(
            IContext context,
            ISettings connection_settings,
            ISettings upload_settings,
            IFieldSet current_field_set,
            ICustomFields custom_fields)
        {
            return ActionResult.Success;
        }

        /// <summary>
        /// Shows a pick list for one field and writes the choice into field_value. The branch is
        /// chosen by the set the field sits in: the root for header fields, the Line Item template
        /// for line fields, and the Payments set or Payment template for payment fields.
        /// </summary>
        public ActionResult BrowseStaticFieldValue(
            IContext context,
            ISettings connection_settings,
            ISettings upload_settings,
            IFieldSet current_field_set,
            string field_name,
            ref string field_value)
        {
            // The client is created before the field name is checked. So a connection failure
            // returns Error even for fields whose lists are fixed.
            if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out XeroClient client))
            {
                return ActionResult.Error;
            }

            // Reference comparison with Root picks out header fields, which live directly on the
            // root set.
            if (current_field_set == current_field_set.Root)
            {
                // fields in root set i.e. all header fields
                switch (field_name)
                {
                    case HeaderFields.InvoiceType:
                        {
                            // Fixed invoice type codes. This overload preselects the current value
                            // and returns the chosen string straight into field_value.
                            var invoiceTypes = new List<string>();
                            invoiceTypes.Add("ACCPAY");
                            invoiceTypes.Add("ACCREC");
                            return context.FormTools.ShowChooseFromListForm("Select Invoice Type", "", invoiceTypes, field_value, out field_value, null, context.OwnerWindow);
                        }

                    case HeaderFields.StatusCode:
                        {
                            // Fixed status codes, offered in the same way as the invoice types.
                            var statusCodes = new List<string>();
                            statusCodes.Add("DRAFT");
                            statusCodes.Add("SUBMITTED");
                            statusCodes.Add("AUTHORISED");
                            return context.FormTools.ShowChooseFromListForm("Select Status Code", "", statusCodes, field_value, out field_value, null, context.OwnerWindow);
                        }

                    case HeaderFields.ContactId:
                        {
                            // Contacts are sorted by name and only names are shown. The form
                            // returns an index, which is mapped back through the same ordered
                            // sequence so it picks the contact that was shown at that position.
                            var items = client.GetContacts().OrderBy(c => c.Name);
                            var intermediate = items.Select(c => c.Name);
                            var result = context.FormTools.ShowChooseFromListForm("Select Contact", "", intermediate, null, false, out IEnumerable<int> index, null, context.OwnerWindow);
                            // field_value is replaced only when the form returns Success; any
                            // other result leaves the existing value as it was.
                            if (result == ActionResult.Success)
                            {
                                var item = items.ElementAt(index.First());
                                // "B" writes the Guid inside braces, 38 characters in all,
                                // matching the field's max_size.
                                field_value = item.Id.ToString("B");
                            }
                            return result;
                        }

                    case HeaderFields.CurrencyCode:
                        {
                            // Currency codes are both shown and stored, so the value-returning
                            // overload can be used directly.
                            var items = client.GetCurrencies().OrderBy(c => c.Code);
                            var intermediate = items.Select(c => c.Code);
                            return context.FormTools.ShowChooseFromListForm("Select Currency", "", intermediate, field_value, out field_value, null, context.OwnerWindow);
                        }
                }
            }
            else if (current_field_set.Definition.TemplateName == Templates.LineItem)
            {
                // fields in line item field set
                switch (field_name)
                {
                    // Entries are shown as "code - name", but only the code is stored.
                    case LineFields.AccountCode:
                        {
                            var items = client.GetAccounts().OrderBy(i => i.Code);
                            var intermediate = items.Select(i => i.Code + " - " + i.Name);
                            var result = context.FormTools.ShowChooseFromListForm("Select Account", "", intermediate, null, false, out IEnumerable<int> index, null, context.OwnerWindow);
                            if (result == ActionResult.Success)
                            {
                                var item = items.ElementAt(index.First());
                                field_value = item.Code;
                            }
                            return result;
                        }

                    case LineFields.ItemCode:
                        {
                            // Items are listed by description, but the stored value is the item's
                            // Code, which ParseLineItemFields copies into LineItem.ItemCode.
                            var items = client.GetItems().OrderBy(i => i.Description);
                            var intermediate = items.Select(i => i.Description);
                            var result = context.FormTools.ShowChooseFromListForm("Select Item", "", intermediate, null, false, out IEnumerable<int> index, null, context.OwnerWindow);
                            if (result == ActionResult.Success)
                            {
                                var item = items.ElementAt(index.First());
                                field_value = item.Code;
                            }
                            return result;
                        }

                    case LineFields.TaxRate:
                        {
                            // Listed by name, but stored as TaxType, the code that the line's Tax
                            // Rate field carries.
                            var items = client.GetTaxRates().OrderBy(i => i.Name);
                            var intermediate = items.Select(i => i.Name);
                            var result = context.FormTools.ShowChooseFromListForm("Select Tax Rate", "", intermediate, null, false, out IEnumerable<int> index, null, context.OwnerWindow);
                            if (result == ActionResult.Success)
                            {
                                var item = items.ElementAt(index.First());
                                field_value = item.TaxType;
                            }
                            return result;
                        }
                }
            }
            else if (current_field_set.Name == HeaderFields.Payments || current_field_set.Definition.TemplateName == Templates.Payment)
            {                
                // fields in payment field set                
                if (field_name == PaymentFields.AccountCode || field_name == PaymentFields.AccountId)
                {
                    // Offers only accounts matching this Xero where filter: bank accounts, or
                    // accounts with payments enabled. Account Code and Account Id share the list
                    // and differ only in what is stored.
                    var items = client.GetAccounts("Type == \"BANK\" OR EnablePaymentsToAccount == true", 0, true).OrderBy(i => i.Code);
                    var intermediate = items.Select(i => i.Code + " - " + i.Name);
                    var result = context.FormTools.ShowChooseFromListForm("Select Account", "", intermediate, null, false, out IEnumerable<int> index, null, context.OwnerWindow);
                    if (result == ActionResult.Success)
                    {
                        var item = items.ElementAt(index.First());
                        // "D" writes the Guid as 36 characters with hyphens and no braces.
                        field_value = field_name == PaymentFields.AccountCode ? item.Code : item.Id.ToString("D");
                    }
                    return result;
                }
            }

            // Reached for any field without a pick list, including unmatched names inside a
            // matched set.
            return ActionResult.NotAvailable;
        }

        /// <summary>
        /// Chooses between two modes based on Attach Document To Invoice. With a value, it only
        /// attaches the file to that existing invoice. Without one, it builds a new invoice from
        /// the fields, uploads it, optionally attaches the document, then posts each parsed
        /// payment. Any exception is logged and turned into Error.
        /// </summary>
        public ActionResult UploadDocument(
            IContext context,
            ISettings connection_settings,
            ISettings upload_settings,
            IFieldSet upload_field_set,
            string document_path,
            string index_file_path,
            IDocumentReferenceCollection document_references,
            IDocumentInfo document_info)
        {
            try
            {
                // Without a client nothing can be sent, so the method returns Error before any
                // field is read.
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out XeroClient client))
                {
                    return ActionResult.Error;
                }

                // upload the document contents as an attachment to an existing invoice (which will already exist in Xero)
                var invoice_id = upload_field_set.BuiltinFields[HeaderFields.AttachDocumentToInvoice].Value;
                // An empty or missing value selects the path that creates a new invoice.
                if (!string.IsNullOrEmpty(invoice_id))
                {
                    context.LogDebugMessage(LogLevel.Information, $"Uploading attachment to invoice: {invoice_id}");

                    var guid = invoice_id.ConvertToGuid();
                    // On failure the client's error text is shown to the user, and no other part
                    // of the field set is used.
                    if (!client.UploadAttachmentFile(AttachmentEndpointType.Invoices, guid, document_path, out string error_message))
                    {
                        context.LogUserErrorMessage(error_message);
                        return ActionResult.Error;
                    }
                }
                else
                {
                    // upload the document contents as part of the invoice                    
                    var attach_document = upload_field_set.Fields[HeaderFields.AttachDocument].Value.ConvertToBoolean();
                    // The invoice and its payments are both parsed before anything is sent, so an
                    // exception while parsing leaves Xero unchanged.
                    var invoice = ParseInvoiceFields(context, upload_field_set);
                    var payments = ParsePaymentFields(context, upload_field_set);

                    // The invoice is passed by ref. The code after this call reads invoice.Id for
                    // the attachment and the payments, so it depends on that Id being set on
                    // return.
                    if (!client.UploadInvoice(ref invoice, out string error_message))
                    {
                        context.LogUserErrorMessage(error_message);
                        return ActionResult.Error;
                    }

                    if (attach_document)
                    {
                        // Attaches the file to the invoice just created, using the Id returned
                        // through the ref argument.
                        if (!client.UploadAttachmentFile(AttachmentEndpointType.Invoices, invoice.Id, document_path, out error_message))
                        {
                            context.LogUserErrorMessage(error_message);
                            return ActionResult.Error;
                        }
                    }

                    // Payments are posted one at a time after the invoice. Nothing here reverses
                    // the invoice or earlier payments if a later payment fails.
                    foreach (var payment in payments.NonNull())
                    {
                        context.LogDebugMessage(LogLevel.Information, $"Setting payment invoice id = '{invoice.Id}'");
                        // A foreach iteration variable cannot be passed by ref, so the payment is
                        // first copied to a local.
                        var p = payment;
                        // Links the payment to the new invoice by Id alone.
                        p.Invoice = new Invoice { Id = invoice.Id };
                        if (!client.UploadPayment(ref p, out error_message))
                        {
                            context.LogUserErrorMessage(error_message);
                            return ActionResult.Error;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, while the user sees only its message.
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Error;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Starts from defaults (tax inclusive, accounts payable, draft, no lines) and overrides
        /// each one only when the matching builtin field has text. Unrecognised field names are
        /// ignored. Lines are then read from the Line Items children.
        /// </summary>
        private static Invoice ParseInvoiceFields(
            IContext context,
            IFieldSet field_set)
        {
            context.LogDebugMessage(LogLevel.Information, "Parsing header fields");
            var invoice = new Invoice();
            invoice.LineAmountTypes = LineAmountType.Inclusive;
            invoice.Type = InvoiceType.AccountsPayable;
            invoice.Status = InvoiceStatus.Draft;
            invoice.LineItems = new List<LineItem>();

            foreach (var builtin_field in field_set.BuiltinFields)
            {
                // Empty values keep the defaults set above; for example, an empty Is Tax Inclusive
                // leaves LineAmountTypes as Inclusive.
                if (!string.IsNullOrEmpty(builtin_field.Value))
                {
                    switch (builtin_field.Name)
                    {
                        case HeaderFields.InvoiceType:
                            invoice.Type = InvoiceTypeNames.ToEnum(builtin_field.Value);
                            break;

                        case HeaderFields.StatusCode:
                            invoice.Status = InvoiceStatusNames.ToEnum(builtin_field.Value);
                            break;

                        case HeaderFields.ContactId:
                            // The contact is referenced by its Id alone, parsed from the stored
                            // text.
                            invoice.Contact = new Contact
                            {
                                Id = builtin_field.Value.ConvertToGuid(),
                            };
                            break;

                        case HeaderFields.CurrencyCode:
                            invoice.CurrencyCode = builtin_field.Value;
                            break;

                        case HeaderFields.CurrencyRate:
                            invoice.CurrencyRate = builtin_field.Value.ConvertToDecimal();
                            break;

                        case HeaderFields.InvoiceNumber:
                            invoice.Number = builtin_field.Value;
                            break;

                        case HeaderFields.Reference:
                            invoice.Reference = builtin_field.Value;
                            break;

                        case HeaderFields.InvoiceDate:
                            invoice.Date = builtin_field.Value.ConvertToDate();
                            break;

                        case HeaderFields.DueDate:
                            invoice.DueDate = builtin_field.Value.ConvertToDate();
                            break;

                        // Net, tax and gross totals are copied as given; nothing here checks them
                        // against the line amounts.
                        case HeaderFields.NetTotal:
                            invoice.SubTotal = builtin_field.Value.ConvertToCurrency();
                            break;

                        case HeaderFields.TaxTotal:
                            invoice.TotalTax = builtin_field.Value.ConvertToCurrency();
                            break;

                        case HeaderFields.GrossTotal:
                            invoice.Total = builtin_field.Value.ConvertToCurrency();
                            break;

                        case HeaderFields.IsTaxInclusive:
                            // Any value that ConvertToBoolean reads as false gives Exclusive.
                            invoice.LineAmountTypes = builtin_field.Value.ConvertToBoolean() ? LineAmountType.Inclusive : LineAmountType.Exclusive;
                            break;
                    }
                }
            }

            context.LogDebugMessage(LogLevel.Information, "Parsing invoice lines");
            // Child sets are sorted by name with NaturalComparer, so the order of the Xero lines
            // follows that comparer's ranking of names such as "Line Item 1" and "Line Item 2".
            var builtin_line_field_sets = field_set.BuiltinFieldSets[HeaderFields.LineItems].FieldSets.OrderBy(i => i.Name, new NaturalComparer());
            foreach (var builtin_line_field_set in builtin_line_field_sets)
            {
                // Ignored sets, and sets not built from the Line Item template, are skipped with a
                // log entry instead of failing the upload.
                if (builtin_line_field_set.IsIgnored)
                {
                    context.LogDebugMessage(LogLevel.Information, $"Skipping '{builtin_line_field_set.Name}', field set is ignored");
                    continue;
                }

                if (builtin_line_field_set.Definition.TemplateName != Templates.LineItem)
                {
                    context.LogDebugMessage(LogLevel.Warning, $"Skipping '{builtin_line_field_set.Name}', field set should be derived from template '{Templates.LineItem}'");
                    continue;
                }

                context.LogDebugMessage(LogLevel.Information, $"Processing '{builtin_line_field_set.Name}'");
                var line_item = ParseLineItemFields(context, builtin_line_field_set);
                invoice.LineItems.Add(line_item);
            }

            return invoice;
        }

        /// <summary>
        /// Copies the non-empty builtin fields onto a new LineItem. It then turns each non-empty
        /// field of the Tracking Categories set into a tracking entry.
        /// </summary>
        private static LineItem ParseLineItemFields(
            IContext context,
            IFieldSet line_field_set)
        {
            context.LogDebugMessage(LogLevel.Information, "Parsing line item fields");
            var line_item = new LineItem();

            foreach (var builtin_field in line_field_set.BuiltinFields)
            {
                if (!string.IsNullOrEmpty(builtin_field.Value))
                {
                    switch (builtin_field.Name)
                    {
                        case LineFields.AccountCode:
                            line_item.AccountCode = builtin_field.Value;
                            break;

                        case LineFields.Description:
                            line_item.Description = builtin_field.Value;
                            break;

                        case LineFields.Total:
                            // Total maps to LineAmount. Quantity and Unit Amount are copied
                            // separately and are not multiplied together here.
                            line_item.LineAmount = builtin_field.Value.ConvertToCurrency();
                            break;

                        case LineFields.TaxAmount:
                            line_item.TaxAmount = builtin_field.Value.ConvertToCurrency();
                            break;

                        case LineFields.TaxRate:
                            line_item.TaxType = builtin_field.Value;
                            break;

                        case LineFields.ItemCode:
                            line_item.ItemCode = builtin_field.Value;
                            break;

                        case LineFields.Quantity:
                            line_item.Quantity = builtin_field.Value.ConvertToDecimal();
                            break;

                        case LineFields.UnitAmount:
                            line_item.UnitAmount = builtin_field.Value.ConvertToCurrency();
                            break;
                    }
                }
            }

            // Looks up Tracking Categories by name in every line set, as instances of the Line
            // Item template contain it.
            if (!line_field_set.FieldSets[LineFields.TrackingCategories].IsIgnored)
            {
                // Reads Fields rather than BuiltinFields because the set declares none of its own;
                // every field here is user-named.
                foreach (var builtin_tracking_field in line_field_set.FieldSets[LineFields.TrackingCategories].Fields)
                {
                    if (string.IsNullOrEmpty(builtin_tracking_field.Value))
                    {
                        continue;
                    }

                    // For example, a field named Region with the value North becomes category
                    // Region with option North.
                    var item_tracking = new ItemTrackingCategory();
                    item_tracking.Name = builtin_tracking_field.Name;
                    item_tracking.Option = builtin_tracking_field.Value;
                    // Tracking is created on first use, so a line with no tracking values keeps
                    // Tracking null.
                    if (line_item.Tracking == null)
                    {
                        line_item.Tracking = new ItemTracking();
                    }

                    context.LogDebugMessage(LogLevel.Information, $"Adding tracking category '{item_tracking.Name}' option '{item_tracking.Option}'");
                    line_item.Tracking.Add(item_tracking);
                }
            }

            return line_item;
        }

        /// <summary>
        /// Returns an empty list when the Payments set is ignored. Otherwise it returns one Payment
        /// per non-ignored child set built from the Payment template, in NaturalComparer order of
        /// their names.
        /// </summary>
        private static IEnumerable<Payment> ParsePaymentFields(
            IContext context,
            IFieldSet field_set)
        {
            context.LogDebugMessage(LogLevel.Information, "Parsing payment fields");
            var payments = new List<Payment>();
            
            // The ignore flag is read through FieldSets, while the children come from
            // BuiltinFieldSets; both are looked up by the Payments name.
            if (!field_set.FieldSets[HeaderFields.Payments].IsIgnored)
            {
                context.LogDebugMessage(LogLevel.Information, "Parsing payment lines");
                var builtin_payment_field_sets = field_set.BuiltinFieldSets[HeaderFields.Payments].FieldSets.OrderBy(i => i.Name, new NaturalComparer());
                foreach (var builtin_payment_field_set in builtin_payment_field_sets)
                {
                    if (builtin_payment_field_set.IsIgnored)
                    {
                        context.LogDebugMessage(LogLevel.Information, $"Skipping '{builtin_payment_field_set.Name}', field set is ignored");
                        continue;
                    }

                    if (builtin_payment_field_set.Definition.TemplateName != Templates.Payment)
                    {
                        context.LogDebugMessage(LogLevel.Warning, $"Skipping '{builtin_payment_field_set.Name}', field set should be derived from template '{Templates.Payment}'");
                        continue;
                    }

                    context.LogDebugMessage(LogLevel.Information, $"Processing '{builtin_payment_field_set.Name}'");
                    var payment = ParsePaymentItemFields(context, builtin_payment_field_set);
                    payments.Add(payment);
                }
            }

            return payments;
        }

        /// <summary>
        /// Fills a new Payment from the non-empty builtin fields. The Invoice link is added later,
        /// in UploadDocument, once the invoice Id is known.
        /// </summary>
        private static Payment ParsePaymentItemFields(
            IContext context,
            IFieldSet payment_item_field_set)
        {
            context.LogDebugMessage(LogLevel.Information, "Parsing payment item fields");
            var payment = new Payment();

            foreach (var builtin_field in payment_item_field_set.BuiltinFields)
            {                
                if (!string.IsNullOrEmpty(builtin_field.Value))
                {
                    switch (builtin_field.Name)
                    {
                        case PaymentFields.AccountCode:
                            // Account is created on first use, so Account Code and Account Id,
                            // whichever comes first, fill one shared Account.
                            if (payment.Account == null)
                            {
                                payment.Account = new Account();
                            }
                            payment.Account.Code = builtin_field.Value;
                            break;

                        case PaymentFields.AccountId:
                            if (payment.Account == null)
                            {
                                payment.Account = new Account();
                            }
                            payment.Account.Id = builtin_field.Value.ConvertToGuid();
                            break;

                        case PaymentFields.Amount:
                            payment.Amount = builtin_field.Value.ConvertToCurrency();
                            break;

                        case PaymentFields.CurrencyRate:
                            payment.CurrencyRate = builtin_field.Value.ConvertToDecimal();
                            break;

                        case PaymentFields.Date:
                            payment.Date = builtin_field.Value.ConvertToDate();
                            break;

                        case PaymentFields.IsReconciled:
                            payment.IsReconciled = builtin_field.Value.ConvertToBoolean();
                            break;

                        case PaymentFields.Reference:
                            payment.Reference = builtin_field.Value;
                            break;

                        case PaymentFields.Status:
                            // ToUpperInvariant makes the match case-insensitive; for example,
                            // "authorised" becomes Authorised. Any other value leaves Status
                            // untouched.
                            switch (builtin_field.Value.ToUpperInvariant())
                            {
                                case "AUTHORISED":
                                    payment.Status = PaymentStatus.Authorised;
                                    break;

                                case "DELETED":
                                    payment.Status = PaymentStatus.Deleted;
                                    break;
                            }
                            break;                            
                    }
                }
            }

            return payment;
        }
    }
}
