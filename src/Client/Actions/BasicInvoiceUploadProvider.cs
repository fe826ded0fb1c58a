using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Xero.Library;
using PriraTor.Connectors.Xero.Library.Model;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Data;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;
using Invoice = Xero.Api.Core.Model.Invoice;

namespace PriraTor.Connectors.Xero.Client.Actions
{
    /// <summary>
    /// Creates an invoice from upload fields or a CSV line-item index, then optionally attaches the
    /// document and records a payment. Alternatively it attaches the document to an existing
    /// invoice.
    /// </summary>
    [ActionDescriptor("InvoiceBasic", "Invoice (Basic)")]
    class BasicInvoiceUploadProvider : IUploadDocument
    {
        #region Constants

        private const string ATTACH_DOCUMENT = "Attach Document";
        private const string ATTACH_DOCUMENT_TO_INVOICE = "Attach Document To Invoice";

        private const string CONTACT_ID_FIELD_NAME = "Contact ID";
        private const string CURRENCY_CODE_FIELD_NAME = "Currency Code";
        private const string CURRENCY_RATE_FIELD_NAME = "Currency Rate";
        private const string INVOICE_NUMBER_FIELD_NAME = "Invoice Number";
        private const string REFERENCE_FIELD_NAME = "Reference";
        private const string INVOICE_DATE_FIELD_NAME = "Invoice Date";
        private const string DUE_DATE_FIELD_NAME = "Due Date";
        private const string NET_TOTAL_FIELD_NAME = "Net Total";
        private const string TAX_TOTAL_FIELD_NAME = "Tax Total";
        private const string GROSS_TOTAL_FIELD_NAME = "Gross Total";
        private const string IS_TAX_INCLUSIVE_FIELD_NAME = "Is Tax Inclusive";
        private const string STATUS_CODE_FIELD_NAME = "Status Code";
        private const string INVOICE_TYPE_FIELD_NAME = "Invoice Type";
        private const string LINE_ITEMS_INDEX_PATH_FIELD_NAME = "Line Items Index Path";

        private const string LINE_FIELD_PREFIX = "Line: ";
        private const string PAY_INVOICE_FIELD_NAME = "Pay Invoice";
        private const string PAYMENT_FIELD_PREFIX = "Payment: ";

        private const string BOOLEAN_FIELD_TYPE = "Boolean";
        private const string CURRENCY_FIELD_TYPE = "Currency";
        private const string DATE_FIELD_TYPE = "Date";
        private const string DECIMAL_FIELD_TYPE = "Decimal";
        private const string GUID_FIELD_TYPE = "Guid";
        private const string STRING_FIELD_TYPE = "String";

        #endregion

        #region Helper Classes

        private class LineUploadField
        {
            private static readonly Regex _lineFieldNameRegex = new Regex(@"^Line(\[(?<line>[0-9]+)\])?: *(?<name>.+)$",
                                                                   RegexOptions.IgnoreCase | RegexOptions.Compiled);
            public LineUploadField(ITargetField field)
            {
                Match name_match = _lineFieldNameRegex.Match(field.Name);
                var line_number_text = name_match.Groups["line"]?.Value;
                LineNo = StringConverter.ForceConvertToInteger(line_number_text, 1);
                // Callers build this only for names that passed IsLineField. On a non-matching
                // name the group would be unmatched and Name would be empty.
                Name = name_match.Groups["name"].Value;
                Value = field.Value;
            }

            public int LineNo { get; }
            public string Name { get; }
            public string Value { get; }

            public static bool IsLineField(ITargetField field)
            {
                return _lineFieldNameRegex.IsMatch(field.Name);
            }
        }

        private static class LineFieldNames
        {
            public const string SkipLine = "Skip Line";
            public const string AccountCode = "Account Code";
            public const string Description = "Description";
            public const string Total = "Total";
            public const string TaxAmount = "Tax Amount";
            public const string TaxRate = "Tax Rate";
            public const string ItemCode = "Item Code";
            public const string Quantity = "Quantity";
            public const string UnitAmount = "Unit Amount";
            public const string TrackingCategoryPrefix = "Tracking Category:";
        }

        private static class PaymentFieldNames
        {
            public const string AccountCode = "Account Code";
            public const string AccountId = "Account Id";
            public const string Date = "Date";
            /// <summary>
            /// Reuses the header constant, so renaming the header field also renames this payment
            /// field.
            /// </summary>
            public const string CurrencyRate = CURRENCY_RATE_FIELD_NAME;
            public const string Amount = "Amount";
            /// <summary>
            /// Shares the header Reference constant, as CurrencyRate does above.
            /// </summary>
            public const string Reference = REFERENCE_FIELD_NAME;
            public const string IsReconciled = "Is Reconciled";
            public const string Status = "Status";
        }

        #endregion

        #region Private Fields

        private Connector _connector;
        private string[] BOOLEAN_FIELD_TYPES = {BOOLEAN_FIELD_TYPE};
        private string[] CURRENCY_FIELD_TYPES = {CURRENCY_FIELD_TYPE};
        private string[] DATE_FIELD_TYPES = {DATE_FIELD_TYPE};
        private string[] DECIMAL_FIELD_TYPES = {DECIMAL_FIELD_TYPE};
        private string[] GUID_FIELD_TYPES = {GUID_FIELD_TYPE};
        private string[] STRING_FIELD_TYPES = {STRING_FIELD_TYPE};
        private string[] FIELD_TYPES = { STRING_FIELD_TYPE, BOOLEAN_FIELD_TYPE, CURRENCY_FIELD_TYPE, DATE_FIELD_TYPE, DECIMAL_FIELD_TYPE, GUID_FIELD_TYPE };

        #endregion

        #region Constructor

        internal BasicInvoiceUploadProvider(Connector connector)
        {
            _connector = connector;
        }

        #endregion

        #region Public Methods

        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            return true;
        }

        public ActionResult GetBuiltinUploadFields(IContext context,
                                                   ISettings connection_settings,
                                                   ISettings upload_settings,
                                                   IFieldSetDefinition upload_field_set)
        {
            // Arbitrary names are needed for indexed fields such as "Line[2]: Total" and for
            // "Line: Tracking Category: ..." fields. These are not in the builtin list below.
            upload_field_set.AllowArbitraryFieldNameEntry = true;
            upload_field_set.AvailableFieldTypes = FIELD_TYPES;

            upload_field_set.AddField(INVOICE_TYPE_FIELD_NAME, "ACCPAY", true, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Required, true);
            upload_field_set.AddField(STATUS_CODE_FIELD_NAME, "SUBMITTED", true, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Required, true);

            // A length of 38 fits a GUID in braced "B" form: 32 hex digits, 4 hyphens and 2
            // braces, as written by the contact browser.
            upload_field_set.AddField(CONTACT_ID_FIELD_NAME, "", false, GUID_FIELD_TYPES, GUID_FIELD_TYPE, 0, 38, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(CURRENCY_CODE_FIELD_NAME, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(CURRENCY_RATE_FIELD_NAME, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(INVOICE_NUMBER_FIELD_NAME, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(REFERENCE_FIELD_NAME, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(INVOICE_DATE_FIELD_NAME, "", false, DATE_FIELD_TYPES, DATE_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(DUE_DATE_FIELD_NAME, "", false, DATE_FIELD_TYPES, DATE_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(NET_TOTAL_FIELD_NAME, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(TAX_TOTAL_FIELD_NAME, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(GROSS_TOTAL_FIELD_NAME, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(IS_TAX_INCLUSIVE_FIELD_NAME, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);

            upload_field_set.AddField(ATTACH_DOCUMENT, "Yes", true, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            // Same 38-character braced GUID form as Contact ID.
            upload_field_set.AddField(ATTACH_DOCUMENT_TO_INVOICE, "", false, GUID_FIELD_TYPES, GUID_FIELD_TYPE, 0, 38, ValueRequiredTypes.Optional, false);

            upload_field_set.AddField(LINE_ITEMS_INDEX_PATH_FIELD_NAME, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.SkipLine, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.AccountCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.Description, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.Total, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.TaxAmount, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.TaxRate, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.ItemCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.Quantity, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(LINE_FIELD_PREFIX + LineFieldNames.UnitAmount, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);

            upload_field_set.AddField(PAY_INVOICE_FIELD_NAME, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.AccountCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.AccountId, "", false, GUID_FIELD_TYPES, GUID_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.Amount, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.CurrencyRate, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.Date, "", false, DATE_FIELD_TYPES, DATE_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.IsReconciled, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, true);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.Reference, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);
            upload_field_set.AddField(PAYMENT_FIELD_PREFIX + PaymentFieldNames.Status, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Optional, false);

            return ActionResult.Success;
        }

        public ActionResult GetCustomUploadFields(IContext context,
                                                  ISettings connection_settings,
                                                  ISettings upload_settings,
                                                  IFieldSet current_field_set,
                                                  ICustomFields custom_fields)
        {
            return ActionResult.Success;
        }

        public ActionResult BrowseStaticFieldValue(IContext context,
                                                   ISettings connection_settings,
                                                   ISettings upload_settings,
                                                   IFieldSet current_field_set,
                                                   string field_name,
                                                   ref string field_value)
        {
            // The client is created before the field is examined, so even the fixed-choice lists
            // fail without a working connection.
            if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out var api_client))
            {
                return ActionResult.Error;
            }

            switch (field_name)
            {
                case INVOICE_TYPE_FIELD_NAME:
                {
                    var invoice_type_choices = new List<string>
                                         {
                                             "ACCPAY",
                                             "ACCREC",
                                         };
                    return context.FormTools.ShowChooseFromListForm("Select Invoice Type", "", invoice_type_choices, field_value, out field_value);
                }
                case STATUS_CODE_FIELD_NAME:
                {
                    var status_choices = new List<string>
                                         {
                                             "DRAFT",
                                             "SUBMITTED",
                                             "AUTHORISED",
                                         };
                    return context.FormTools.ShowChooseFromListForm("Select Status Code", "", status_choices, field_value, out field_value);
                }
                case CONTACT_ID_FIELD_NAME:
                {
                    // The chosen index refers to this sorted order, and ElementAt below
                    // re-enumerates the same query. OrderBy is stable, so both passes yield the
                    // same order.
                    var contacts = api_client.GetContacts("", 100).OrderBy(c => c.Name);
                    var options = contacts.Select(c => c.Name);
                    var result = context.FormTools.ShowChooseFromListForm("Select Contact", "", options, null, false, out var selected_indices);
                    if (result != ActionResult.Success)
                    {
                        return result;
                    }

                    // Success is taken to mean at least one row was chosen. With no selection,
                    // First throws.
                    Contact contact = contacts.ElementAt(selected_indices.First());
                    // Braced "B" form, 38 characters, which fits the length set on the builtin
                    // field.
                    field_value = contact.Id.ToString("B");
                    return result;
                }
                case CURRENCY_CODE_FIELD_NAME:
                {
                    var currency_choices = api_client.GetCurrencies("", 100).OrderBy(c => c.Code).Select(c => c.Code);
                    return context.FormTools.ShowChooseFromListForm("Select Currency", "", currency_choices, field_value, out field_value);
                }
                case LINE_FIELD_PREFIX + LineFieldNames.AccountCode:
                {
                    var accounts = api_client.GetAccounts("", 100).OrderBy(i => i.Code);
                    var options = accounts.Select(i => i.Code + " - " + i.Name);
                    var result = context.FormTools.ShowChooseFromListForm("Select Account", "", options, null, false, out var selected_indices);
                    if (result != ActionResult.Success)
                    {
                        return result;
                    }

                    Account account = accounts.ElementAt(selected_indices.First());
                    field_value = account.Code;
                    return result;
                }
                case PAYMENT_FIELD_PREFIX + PaymentFieldNames.AccountCode:
                case PAYMENT_FIELD_PREFIX + PaymentFieldNames.AccountId:
                {
                    // Only accounts that can take a payment are offered: bank accounts or accounts
                    // with payments enabled.
                    var accounts = api_client.GetAccounts(@"Type == ""BANK"" OR EnablePaymentsToAccount == true", 0, true).OrderBy(i => i.Code);
                    var options = accounts.Select(i => i.Code + " - " + i.Name);
                    var result = context.FormTools.ShowChooseFromListForm("Select Account", "", options, null, false, out var selected_indices);
                    if (result != ActionResult.Success)
                    {
                        return result;
                    }

                    Account account = accounts.ElementAt(selected_indices.First());
                    // The same picker serves both fields. Account Code stores the code, and
                    // Account Id stores the GUID in "D" form without braces.
                    field_value = field_name == PAYMENT_FIELD_PREFIX + PaymentFieldNames.AccountCode ? account.Code : account.Id.ToString("D");
                    return result;
                }
                case LINE_FIELD_PREFIX + LineFieldNames.ItemCode:
                {
                    var items = api_client.GetItems("", 100).OrderBy(i => i.Description);
                    var options = items.Select(i => i.Description);
                    var result = context.FormTools.ShowChooseFromListForm("Select Item", "", options, null, false, out var selected_indices);
                    if (result != ActionResult.Success)
                    {
                        return result;
                    }

                    Item item = items.ElementAt(selected_indices.First());
                    // The list shows descriptions but the stored value is the item code. Items
                    // sharing a description look identical in the list.
                    field_value = item.Code;
                    return result;
                }
                case LINE_FIELD_PREFIX + LineFieldNames.TaxRate:
                {
                    var tax_rates = api_client.GetTaxRates("", 100).OrderBy(i => i.Name);
                    var options = tax_rates.Select(i => i.Name);
                    var result = context.FormTools.ShowChooseFromListForm("Select Tax Rate", "", options, null, false, out var selected_indices);
                    if (result != ActionResult.Success)
                    {
                        return result;
                    }

                    TaxRate tax_rate = tax_rates.ElementAt(selected_indices.First());
                    // Stores the tax type, not the display name, because that is what the line's
                    // TaxType receives.
                    field_value = tax_rate.TaxType;
                    return result;
                }
                default:
                {
                    // Only the fields listed above offer a value browser.
                    return ActionResult.NotSupported;
                }
            }
        }

        public ActionResult UploadDocument(IContext context,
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
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out var api_client))
                {
                    return ActionResult.Error;
                }

                // A value here switches the whole upload to attachment-only mode. No invoice is
                // created, and every other field, including Pay Invoice, is ignored.
                string attach_to_invoice_id = upload_field_set.BuiltinFields[ATTACH_DOCUMENT_TO_INVOICE].Value;
                if (!string.IsNullOrEmpty(attach_to_invoice_id))
                {
                    context.LogDebugMessage($"Uploading attachment to invoice: {attach_to_invoice_id}");
                    Guid invoice_id = StringConverter.ConvertToGuid(attach_to_invoice_id);

                    // Upload the attachment.
                    string message;
                    if (!api_client.UploadAttachmentFile(AttachmentEndpointType.Invoices, invoice_id, document_path, out message))
                    {
                        context.LogUserErrorMessage(message);
                        return ActionResult.Error;
                    }
                }
                else
                {
                    // These values stand when the matching fields are empty: accounts payable,
                    // draft, tax-inclusive lines. An empty Status Code therefore gives a draft,
                    // not the SUBMITTED default shown on the builtin field.
                    var invoice_to_upload = new Invoice
                                            {
                                                LineAmountTypes = LineAmountType.Inclusive,
                                                Type = InvoiceType.AccountsPayable,
                                                Status = InvoiceStatus.Draft,
                                            };

                    // Starts true to match the "Yes" default on the builtin field. An empty Attach
                    // Document value therefore still attaches.
                    bool attach_document = true;
                    bool pay_invoice = false;
                    string invoice_line_items_path = "";
                    foreach (ITargetField field in upload_field_set.Fields)
                    {
                        context.LogDebugMessage($"Field '{field.Name}' = '{field.Value}'");

                        // Empty values are skipped, so an empty field never clears a value. It
                        // leaves the initial one in place.
                        if (string.IsNullOrEmpty(field.Value))
                        {
                            continue;
                        }

                        // Line and payment fields fall through this switch untouched. They are
                        // read later from the same field set, and unknown names are ignored.
                        switch (field.Name)
                        {
                            case INVOICE_TYPE_FIELD_NAME:
                                invoice_to_upload.Type = InvoiceTypeNames.ToEnum(field.Value);
                                break;
                            case STATUS_CODE_FIELD_NAME:
                                invoice_to_upload.Status = InvoiceStatusNames.ToEnum(field.Value);
                                break;
                            case CONTACT_ID_FIELD_NAME:
                                invoice_to_upload.Contact = new Contact {Id = StringConverter.ConvertToGuid(field.Value)};
                                break;
                            case CURRENCY_CODE_FIELD_NAME:
                                invoice_to_upload.CurrencyCode = field.Value;
                                break;
                            case CURRENCY_RATE_FIELD_NAME:
                                invoice_to_upload.CurrencyRate = StringConverter.ConvertToDecimal(field.Value);
                                break;
                            case INVOICE_NUMBER_FIELD_NAME:
                                invoice_to_upload.Number = field.Value;
                                break;
                            case REFERENCE_FIELD_NAME:
                                invoice_to_upload.Reference = field.Value;
                                break;
                            case INVOICE_DATE_FIELD_NAME:
                                invoice_to_upload.Date = StringConverter.ConvertToDate(field.Value);
                                break;
                            case DUE_DATE_FIELD_NAME:
                                invoice_to_upload.DueDate = StringConverter.ConvertToDate(field.Value);
                                break;
                            case NET_TOTAL_FIELD_NAME:
                                invoice_to_upload.SubTotal = StringConverter.ConvertToCurrency(field.Value);
                                break;
                            case TAX_TOTAL_FIELD_NAME:
                                invoice_to_upload.TotalTax = StringConverter.ConvertToCurrency(field.Value);
                                break;
                            case GROSS_TOTAL_FIELD_NAME:
                                invoice_to_upload.Total = StringConverter.ConvertToCurrency(field.Value);
                                break;
                            case IS_TAX_INCLUSIVE_FIELD_NAME:
                                // An explicit false gives exclusive amounts, while an empty value
                                // keeps the inclusive default.
                                invoice_to_upload.LineAmountTypes = (StringConverter.ConvertToBoolean(field.Value)
                                                                         ? LineAmountType.Inclusive
                                                                         : LineAmountType.Exclusive);
                                break;
                            case LINE_ITEMS_INDEX_PATH_FIELD_NAME:
                                invoice_line_items_path = field.Value;
                                break;
                            case ATTACH_DOCUMENT:
                                attach_document = StringConverter.ConvertToBoolean(field.Value);
                                break;
                            case PAY_INVOICE_FIELD_NAME:
                                pay_invoice = StringConverter.ConvertToBoolean(field.Value);
                                break;
                        }
                    }

                    // A whitespace-only path counts as absent, so the lines come from the "Line"
                    // fields instead of a file.
                    if (string.IsNullOrWhiteSpace(invoice_line_items_path))
                    {
                        context.LogDebugMessage("Extracting invoice line from upload fields");
                        invoice_to_upload.LineItems = GetInvoiceLineFromUploadFields(context, upload_field_set.Fields);
                    }
                    else
                    {
                        // A relative index path is resolved with the document's own folder as
                        // base.
                        invoice_line_items_path = FileSystemUtil.GetFullPath(invoice_line_items_path, Path.GetDirectoryName(document_path));
                        context.LogDebugMessage("Extracting invoice line(s) from line items index file");
                        invoice_to_upload.LineItems = GetInvoiceLinesFromIndexFile(context, upload_field_set.Fields, invoice_line_items_path);
                    }

                    // Create invoice
                    string message;
                    // Passed by ref. The Id used for the attachment and the payment below is read
                    // from this object after the call.
                    if (!api_client.UploadInvoice(ref invoice_to_upload, out message))
                    {
                        context.LogUserErrorMessage(message);
                        return ActionResult.Error;
                    }

                    // Attach source document to Xero Invoice
                    if (attach_document
                        && !api_client.UploadAttachmentFile(AttachmentEndpointType.Invoices, invoice_to_upload.Id, document_path, out message))
                    {
                        // The invoice already exists at this point. Returning Error here leaves it
                        // in place with no attachment and no payment.
                        context.LogUserErrorMessage(message);
                        return ActionResult.Error;
                    }

                    if (pay_invoice)
                    {
                        // Payment fields are read only when Pay Invoice is true. Otherwise they
                        // are ignored even if filled in.
                        Payment payment_info = GetPaymentFromUploadFields(context, upload_field_set.Fields);
                        context.LogDebugMessage($"Setting payment invoice id = '{invoice_to_upload.Id}'");
                        // The payment links to the invoice through a new object that carries only
                        // the Id.
                        payment_info.Invoice = new Invoice
                                               {
                                                   Id = invoice_to_upload.Id,
                                               };

                        if (!api_client.UploadPayment(ref payment_info, out message))
                        {
                            context.LogUserErrorMessage(message);
                            return ActionResult.Error;
                        }
                    }
                }

                return ActionResult.Success;
            }
            catch (Exception error)
            {
                context.LogException(LogLevel.ErrorDetailed, error);
                context.LogUserErrorMessage(error.Message);
                return ActionResult.Error;
            }
        }

        private List<LineItem> GetInvoiceLineFromUploadFields(IContext context, IFieldsView<ITargetField> upload_fields)
        {
            var invoice_lines = new List<LineItem>();

            // Groups by the [n] index, in ascending order. "Line: Total" and "Line[1]: Total" land
            // in the same group, and whichever comes later in the field set wins. Gaps in
            // numbering are allowed: Line[2] and Line[5] become the first and second invoice
            // lines.
            var line_groups = upload_fields.Where((field) => LineUploadField.IsLineField(field))
                                           .Select((field) => new LineUploadField(field))
                                           .GroupBy((field) => field.LineNo)
                                           .OrderBy((group) => group.Key)
                                           .ToList();

            // This counts groups in order, not the [n] index. With Line[2] and Line[5] the log
            // shows #1 and #2.
            var line_no = 0;
            foreach (IGrouping<int, LineUploadField> line_fields in line_groups)
            {
                line_no++;
                // Skip Line is read before any other field of the group, so a skipped line adds
                // nothing to the invoice. The values themselves are not converted.
                var skip_value = line_fields.FirstOrDefault((field) => field.Name == LineFieldNames.SkipLine)?.Value;
                if (!String.IsNullOrEmpty(skip_value) && StringConverter.ConvertToBoolean(skip_value))
                {
                    context.LogDebugMessage($"Skipping line #{line_no}");
                    continue;
                }

                context.LogDebugMessage($"Processing line #{line_no}");
                var line_to_upload = new LineItem();
                foreach (LineUploadField field in line_fields)
                {
                    if (String.IsNullOrEmpty(field.Value))
                    {
                        continue;
                    }

                    context.LogDebugMessage($"Setting '{field.Name}' = '{field.Value}'");
                    switch (field.Name)
                    {
                        case LineFieldNames.AccountCode:
                            line_to_upload.AccountCode = field.Value;
                            break;
                        case LineFieldNames.Description:
                            line_to_upload.Description = field.Value;
                            break;
                        case LineFieldNames.Total:
                            line_to_upload.LineAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case LineFieldNames.TaxAmount:
                            line_to_upload.TaxAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case LineFieldNames.TaxRate:
                            line_to_upload.TaxType = field.Value;
                            break;
                        case LineFieldNames.ItemCode:
                            line_to_upload.ItemCode = field.Value;
                            break;
                        case LineFieldNames.Quantity:
                            line_to_upload.Quantity = StringConverter.ConvertToDecimal(field.Value);
                            break;
                        case LineFieldNames.UnitAmount:
                            line_to_upload.UnitAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        default:
                            // Unlisted names are ignored unless they carry the tracking prefix.
                            // The text after the prefix is the category and the value is the
                            // option. For example, "Line: Tracking Category: Region" = "North"
                            // gives category "Region" with option "North".
                            if (field.Name.StartsWith(LineFieldNames.TrackingCategoryPrefix, StringComparison.CurrentCultureIgnoreCase))
                            {
                                var tracking = new ItemTrackingCategory();
                                tracking.Name = field.Name.Substring(LineFieldNames.TrackingCategoryPrefix.Length).Trim();
                                tracking.Option = field.Value;
                                // Tracking is created only on the first category, so a line
                                // without tracking fields sends none.
                                if (line_to_upload.Tracking == null)
                                {
                                    line_to_upload.Tracking = new ItemTracking();
                                }

                                context.LogDebugMessage($"Adding tracking category '{tracking.Name}' option '{tracking.Option}'");
                                line_to_upload.Tracking.Add(tracking);
                            }
                            break;
                    }
                }
                invoice_lines.Add(line_to_upload);
            }
            return invoice_lines;
        }

        private List<LineItem> GetInvoiceLinesFromIndexFile(IContext context, IFieldsView<ITargetField> upload_fields, string index_file_path)
        {
            var invoice_lines = new List<LineItem>();
            var index_file = CsvReader.Open(index_file_path, true, true, true, context);
            // LineCount includes the header row, so at least 2 rows are needed before any line can
            // be built. The exception thrown here is caught in UploadDocument and turned into a
            // user error.
            if (index_file.LineCount <= 1)
            {
                throw new Exception("CSV processing requires a header row and at least 1 line data row");
            }

            // In index-file mode each mapped line field holds a CSV column name, not a value.
            // Every mapped field is applied to every data row, and any [n] index on the field name
            // is ignored. For example, "Line: Total" = "Amount" reads the Amount column of each
            // row into that row's line total.
            var mapped_line_fields = upload_fields.Where((field) => LineUploadField.IsLineField(field) && !String.IsNullOrEmpty(field.Value))
                                                  .Select((field) => new LineUploadField(field));

            // Row 0 is the header, so data starts at 1. The line number in the log messages is the
            // CSV row index.
            for (var line_no = 1; line_no < index_file.LineCount; line_no++)
            {
                CsvLineData line = index_file[line_no];

                string skip_value = mapped_line_fields.FirstOrDefault((field) => field.Name == LineFieldNames.SkipLine)?.Value;
                // The Skip Line field names a column, and that row's value in the column decides
                // whether the row is skipped. An empty mapping never skips a row.
                if (!String.IsNullOrEmpty(skip_value) && StringConverter.ConvertToBoolean(line.GetColumnValue(skip_value)))
                {
                    context.LogDebugMessage($"Skipping line #{line_no}");
                    continue;
                }

                context.LogDebugMessage($"Processing line #{line_no}");
                var line_to_upload = new LineItem();
                foreach (LineUploadField field in mapped_line_fields)
                {
                    // An empty cell leaves that property unset on this row only.
                    string line_value = line.GetColumnValue(field.Value);
                    if (String.IsNullOrEmpty(line_value))
                    {
                        continue;
                    }

                    context.LogDebugMessage($"Setting '{field.Name}' = '{line_value}'");
                    switch (field.Name)
                    {
                        case LineFieldNames.AccountCode:
                            line_to_upload.AccountCode = line_value;
                            break;
                        case LineFieldNames.Description:
                            line_to_upload.Description = line_value;
                            break;
                        case LineFieldNames.Total:
                            line_to_upload.LineAmount = StringConverter.ConvertToCurrency(line_value);
                            break;
                        case LineFieldNames.TaxAmount:
                            line_to_upload.TaxAmount = StringConverter.ConvertToCurrency(line_value);
                            break;
                        case LineFieldNames.TaxRate:
                            line_to_upload.TaxType = line_value;
                            break;
                        case LineFieldNames.ItemCode:
                            line_to_upload.ItemCode = line_value;
                            break;
                        case LineFieldNames.Quantity:
                            line_to_upload.Quantity = StringConverter.ConvertToDecimal(line_value);
                            break;
                        case LineFieldNames.UnitAmount:
                            line_to_upload.UnitAmount = StringConverter.ConvertToCurrency(line_value);
                            break;
                        default:
                            if (field.Name.StartsWith(LineFieldNames.TrackingCategoryPrefix, StringComparison.CurrentCultureIgnoreCase))
                            {
                                var tracking = new ItemTrackingCategory();
                                tracking.Name = field.Name.Substring(LineFieldNames.TrackingCategoryPrefix.Length).Trim();
                                tracking.Option = line_value;
                                if (line_to_upload.Tracking == null)
                                {
                                    line_to_upload.Tracking = new ItemTracking();
                                }

                                context.LogDebugMessage($"Adding tracking category '{tracking.Name}' option '{tracking.Option}'");
                                line_to_upload.Tracking.Add(tracking);
                            }
                            break;
                    }
                }
                invoice_lines.Add(line_to_upload);
            }
            return invoice_lines;
        }

        private Payment GetPaymentFromUploadFields(IContext context, IFieldsView<ITargetField> upload_fields)
        {
            var payment_info = new Payment();
            // Account is created up front so either Account Code or Account Id can be set on it.
            // If both are given, both are sent.
            payment_info.Account = new Account();

            context.LogDebugMessage("Reading payment details from upload fields");
            foreach (ITargetField field in upload_fields)
            {
                if (String.IsNullOrEmpty(field.Value))
                {
                    continue;
                }

                // The prefix is matched without regard to case, but the remaining name must match
                // the PaymentFieldNames constants exactly.
                if (!field.Name.StartsWith(PAYMENT_FIELD_PREFIX, StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                // Strips the 9-character "Payment: " prefix, so "Payment: Amount" becomes
                // "Amount".
                string name = field.Name.Substring(PAYMENT_FIELD_PREFIX.Length);
                context.LogDebugMessage($"Setting '{name}' = '{field.Value}'");
                switch (name)
                {
                    case PaymentFieldNames.AccountCode:
                        payment_info.Account.Code = field.Value;
                        break;
                    case PaymentFieldNames.AccountId:
                        payment_info.Account.Id = StringConverter.ConvertToGuid(field.Value);
                        break;
                    case PaymentFieldNames.Amount:
                        payment_info.Amount = StringConverter.ConvertToCurrency(field.Value);
                        break;
                    case PaymentFieldNames.CurrencyRate:
                        payment_info.CurrencyRate = StringConverter.ConvertToDecimal(field.Value);
                        break;
                    case PaymentFieldNames.Date:
                        payment_info.Date = StringConverter.ConvertToDate(field.Value);
                        break;
                    case PaymentFieldNames.IsReconciled:
                        payment_info.IsReconciled = StringConverter.ConvertToBoolean(field.Value);
                        break;
                    case PaymentFieldNames.Reference:
                        payment_info.Reference = field.Value;
                        break;
                    case PaymentFieldNames.Status:
                        // Only AUTHORISED and DELETED are recognised, in any case. Any other value
                        // leaves Status unset.
                        switch (field.Value.ToUpperInvariant())
                        {
                            case "AUTHORISED":
                                payment_info.Status = PaymentStatus.Authorised;
                                break;
                            case "DELETED":
                                payment_info.Status = PaymentStatus.Deleted;
                                break;
                        }
                        break;
                }
            }
            return payment_info;
        }

        #endregion
    }
}
