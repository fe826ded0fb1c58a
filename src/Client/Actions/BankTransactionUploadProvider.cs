/*
 * Declares the fields a bank transaction upload accepts, offers pick lists for some of them by
 * querying Xero through the connector's client, and turns a filled field set into a Xero
 * BankTransaction that it posts, with an optional attachment after it. GetBuiltinUploadFields
 * declares header fields and a "Line Items" set whose children are built from a "Line Item"
 * template. BrowseStaticFieldValue and the parse methods find those fields again through the same
 * HeaderFields, LineFields and Templates name constants. UploadDocument gets a client, parses the
 * header and then each line item, uploads the transaction, and only after that attaches the file
 * using the uploaded transaction's Id. The connector given to the constructor is the only instance
 * state.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Xero.Library;
using PriraTor.Connectors.Xero.Library.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Types;
using Xero.Api.Core.Model.Status;
using PriraTor.Connectors.Sdk.Common;

namespace PriraTor.Connectors.Xero.Client.Actions
{
    /// <summary>
    /// The UploadProvider for uploading transactions to the Xero API
    /// </summary>
    [ActionDescriptor("BankTransaction", "Bank Transaction")]
    internal class BankTransactionUploadProvider : IUploadDocument
    {
        /// <summary>
        /// Allowed field types
        /// </summary>
        private const string BOOLEAN_FIELD_TYPE = "Boolean";
        /// <summary>
        /// Type names offered to the field set definition; each one also appears in FIELD_TYPES
        /// below.
        /// </summary>
        private const string CURRENCY_FIELD_TYPE = "Currency";
        private const string DATE_FIELD_TYPE = "Date";
        private const string DECIMAL_FIELD_TYPE = "Decimal";
        private const string GUID_FIELD_TYPE = "Guid";
        private const string STRING_FIELD_TYPE = "String";

        /// <summary>
        /// Single-element arrays given as the permitted types of a field, so each field declared
        /// below accepts only its one type.
        /// </summary>
        private readonly string[] BOOLEAN_FIELD_TYPES = new[] { BOOLEAN_FIELD_TYPE };
        private readonly string[] CURRENCY_FIELD_TYPES = new[] { CURRENCY_FIELD_TYPE };
        private readonly string[] DATE_FIELD_TYPES = new[] { DATE_FIELD_TYPE };
        private readonly string[] DECIMAL_FIELD_TYPES = new[] { DECIMAL_FIELD_TYPE };
        private readonly string[] GUID_FIELD_TYPES = new[] { GUID_FIELD_TYPE };
        private readonly string[] STRING_FIELD_TYPES = new[] { STRING_FIELD_TYPE };
        /// <summary>
        /// List of all allowable field types
        /// </summary>
        private readonly string[] FIELD_TYPES = new[] { STRING_FIELD_TYPE, BOOLEAN_FIELD_TYPE, CURRENCY_FIELD_TYPE, DATE_FIELD_TYPE, DECIMAL_FIELD_TYPE, GUID_FIELD_TYPE };
        /// <summary>
        /// The Connector
        /// </summary>
        private Connector _connector;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector">The connector instance </param>
        internal BankTransactionUploadProvider(Connector connector)
        {
            // Both BrowseStaticFieldValue and UploadDocument ask this connector for a new
            // XeroClient on every call; nothing else is cached.
            _connector = connector;
        }

        /// <summary>
        /// Defines the settings
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="setting_definitions">The settings collection</param>
        /// <returns>The success of the operation</returns>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            // Adds no settings of its own and always reports success.
            return true;
        }

        /// <summary>
        /// Returns the list of available static fields for an upload, or allows an alternate behaviour for arbitrary field name entry.
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="connection_settings">The connection settings</param>
        /// <param name="upload_settings">The upload settings</param>
        /// <param name="upload_field_set">The fieldset definition for the upload</param>
        /// <returns>The success of the operation</returns>
        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            // Arbitrary names are switched off, so the fields declared below are the only ones a
            // user can map; FIELD_TYPES is the full set of selectable types.
            upload_field_set.AllowArbitraryFieldNameEntry = false;
            upload_field_set.AvailableFieldTypes = FIELD_TYPES;

            // The defaults "RECEIVE" here and "AUTHORISED" on Status Code are values offered by
            // BrowseStaticFieldValue. ParseBankTransactionFields also falls back to Receive and
            // Authorised when these fields are left empty. Across this method, the final argument
            // is true for exactly the fields that BrowseStaticFieldValue has a case for.
            upload_field_set.AddField(HeaderFields.Type, "RECEIVE", true, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.FromEmpty, true);
            upload_field_set.AddField(HeaderFields.ContactId, "", false, GUID_FIELD_TYPES, GUID_FIELD_TYPE, 0, 38, ValueRequiredTypes.None, true);
            upload_field_set.AddField(HeaderFields.BankAccount, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, true);
            upload_field_set.AddField(HeaderFields.IsReconciled, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.Date, "", false, DATE_FIELD_TYPES, DATE_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.Reference, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.CurrencyCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, true);
            upload_field_set.AddField(HeaderFields.CurrencyRate, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.Url, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.StatusCode, "AUTHORISED", true, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.FromEmpty, true);
            upload_field_set.AddField(HeaderFields.IsTaxInclusive, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.NetTotal, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.TaxTotal, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            upload_field_set.AddField(HeaderFields.GrossTotal, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            // Defaults to "Yes". UploadDocument reads this field by name with ConvertToBoolean
            // before parsing, so the field must stay declared.
            upload_field_set.AddField(HeaderFields.AttachDocument, "Yes", true, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);

            // Define "Line Items" field set
            var line_item_set = upload_field_set.AddFieldSet(HeaderFields.LineItems, FIELD_TYPES, true, ValueRequiredTypes.FromEmpty);

            // Children created from this template report Definition.TemplateName "Line Item".
            // BrowseStaticFieldValue checks that name to pick its line cases, and
            // ParseBankTransactionFields checks it to decide which children to parse.
            var line_item = line_item_set.Templates.AddFieldSet(Templates.LineItem, FIELD_TYPES, true, ValueRequiredTypes.None);
            line_item.AddField(LineFields.Description, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            line_item.AddField(LineFields.Quantity, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            line_item.AddField(LineFields.UnitAmount, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            line_item.AddField(LineFields.AccountCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, true);
            line_item.AddField(LineFields.ItemCode, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, true);
            line_item.AddField(LineFields.TaxRate, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, true);
            line_item.AddField(LineFields.Total, "", false, CURRENCY_FIELD_TYPES, CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.None, false);
            // A nested set with no predefined fields. ParseLineItemFields treats each field in it
            // as a tracking category, using its name as the category and its value as the option.
            line_item.AddFieldSet(LineFields.TrackingCategories, FIELD_TYPES, true, ValueRequiredTypes.None);

            // Seeds one child from the template. At upload, children are ordered by name with
            // NaturalComparer, so additional children should follow the same naming.
            line_item_set.AddFieldSet("Line Item 1", line_item, ValueRequiredTypes.None);

            return ActionResult.Success;
        }

        /// <summary>
        /// Returns the list of available custom fields for a given field set, or allows an alternate behaviour for arbitrary field name entry. Can be left blank if not required.
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="connection_settings">The connection settings</param>
        /// <param name="upload_settings">The upload settings</param>
        /// <param name="current_field_set">The current depth of the fieldset</param>
        /// <param name="custom_fields">The custom fields definition for the upload</param>
        /// <returns>The success of the operation</returns>
        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            // Adds no custom fields. Returning success lets the upload go ahead with the builtin
            // fields only.
            return ActionResult.Success;
        }

        /// <summary>
        /// Returns a custom value from the given array of available choices.
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="connection_settings">The connection settings</param>
        /// <param name="upload_settings">The upload settings</param>
        /// <param name="current_field_set">The current depth of the fieldset</param>
        /// <param name="field_name">The name of the field to select a value</param>
        /// <param name="field_value">Return the selected value</param>
        /// <returns>The success of the operation</returns>
        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            XeroClient client;

            // The client is created before the field name is examined. If it cannot be created,
            // even the fixed Type and Status Code lists are not shown and the result is Failure.
            if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out client))
            {
                return ActionResult.Failure;
            }

            bool isHeader = false;

            // Only the root field set is treated as the header. Any child set is matched by its
            // template name in the else branch below.
            if (ReferenceEquals(current_field_set, current_field_set.Root))
            {
                isHeader = true;
            }

            if (isHeader)
            {
                switch (field_name)
                {
                    case HeaderFields.Type:
                        {
                            var choices = new List<string> { "RECEIVE", "SPEND" };
                            // The current field_value is passed in as the preselection, and the
                            // form's chosen value is written back through the same ref parameter.
                            return context.FormTools.ShowChooseFromListForm("Select Transaction Type", "", choices, field_value, out field_value, null, context.OwnerWindow);
                        }

                    case HeaderFields.StatusCode:
                        {
                            var choices = new List<string> { "AUTHORISED", "DELETED" };
                            return context.FormTools.ShowChooseFromListForm("Select Transaction Status Code", "", choices, field_value, out field_value, null, context.OwnerWindow);
                        }

                    case HeaderFields.ContactId:
                        {
                            // The form returns an index into the choices. Because choices is
                            // projected from this same ordered sequence, the index leads back to
                            // the matching contact through ElementAt.
                            var contacts = client.GetContacts("", 100, false)
                                                 .OrderBy(c => c.Name);
                            var choices = contacts.Select(c => c.Name);

                            IEnumerable<int> indexes;
                            var actionResult = context.FormTools.ShowChooseFromListForm("Select Contact", "", choices, null, false, out indexes, null, context.OwnerWindow);

                            if (actionResult == ActionResult.Success)
                            {
                                // Only the first returned index is used. The Id is stored in "D"
                                // format, hyphen-separated with no braces, which
                                // ParseBankTransactionFields turns back into a Guid with
                                // ConvertToGuid.
                                var contact = contacts.ElementAt(indexes.First());
                                field_value = contact.Id.ToString("D");
                            }

                            return actionResult;
                        }

                    case HeaderFields.CurrencyCode:
                        {
                            // Currency codes are the choices and the stored value at once, so no
                            // index lookup is needed here.
                            var choices = client.GetCurrencies("", 100, false)
                                                .OrderBy(c => c.Code)
                                                .Select(c => c.Code);
                            return context.FormTools.ShowChooseFromListForm("Select Currency", "", choices, field_value, out field_value, null, context.OwnerWindow);
                        }

                    case HeaderFields.BankAccount:
                        {
                            var accounts = client.GetAccounts("", 100, false)
                                                 .OrderBy(i => i.Code);
                            // Each choice shows the code and the name, for example code 200 and
                            // name Sales gives "200 - Sales". The stored value is taken from the
                            // Account object, not from this text.
                            var choices = accounts.Select(i => i.Code + " - " + i.Name);

                            IEnumerable<int> indexes;

                            var actionResult = context.FormTools.ShowChooseFromListForm("Select Account", "", choices, null, false, out indexes, null, context.OwnerWindow);

                            if (actionResult == ActionResult.Success)
                            {
                                Account account = accounts.ElementAt(indexes.First());
                                // Falls back to the account Id when Code is null.
                                // AccountLinkFromFieldValue later parses a Guid string into Id and
                                // keeps any other text as Code, so both forms round-trip.
                                field_value = account.Code ?? account.Id.ToString("D");
                            }

                            return actionResult;
                        }

                    default:
                        break;
                }
            }
            else if (current_field_set.Definition.TemplateName == Templates.LineItem)
            {
                switch (field_name)
                {
                    case LineFields.AccountCode:
                        {
                            var accounts = client.GetAccounts("", 100, false)
                                                 .OrderBy(i => i.Code);
                            var choices = accounts.Select(i => i.Code + " - " + i.Name);

                            IEnumerable<int> indexes;

                            var actionResult = context.FormTools.ShowChooseFromListForm("Select Account", "", choices, null, false, out indexes, null, context.OwnerWindow);

                            if (actionResult == ActionResult.Success)
                            {
                                Account account = accounts.ElementAt(indexes.First());
                                // Unlike the header Bank Account case, only the Code is stored,
                                // with no Id fallback, so an account with a null Code leaves
                                // field_value null.
                                field_value = account.Code;
                            }

                            return actionResult;
                        }
                    case LineFields.ItemCode:
                        {
                            // Items are ordered and shown by Description, but the value stored is
                            // the item's Code, which ParseLineItemFields places in
                            // LineItem.ItemCode.
                            var items = client.GetItems("", 100, false)
                                        .OrderBy(i => i.Description);
                            var choices = items.Select(i => i.Description);

                            IEnumerable<int> indexes;

                            var actionResult = context.FormTools.ShowChooseFromListForm("Select Item", "", choices, null, false, out indexes, null, context.OwnerWindow);

                            if (actionResult == ActionResult.Success)
                            {
                                Item item = items.ElementAt(indexes.First());
                                field_value = item.Code;
                            }

                            return actionResult;
                        }

                    case LineFields.TaxRate:
                        {
                            // Tax rates are shown by Name, but TaxType is stored.
                            // ParseLineItemFields copies that value into LineItem.TaxType.
                            var taxes = client.GetTaxRates("", 100, false)
                                              .OrderBy(i => i.Name);
                            var choices = taxes.Select(i => i.Name);

                            IEnumerable<int> indexes;

                            var actionResult = context.FormTools.ShowChooseFromListForm("Select Tax Rate", "", choices, null, false, out indexes, null, context.OwnerWindow);

                            if (actionResult == ActionResult.Success)
                            {
                                var tax = taxes.ElementAt(indexes.First());
                                field_value = tax.TaxType;
                            }

                            return actionResult;
                        }

                    default:
                        break;
                }
            }

            // Reached for any field without a pick list, and for child sets that were not built
            // from the Line Item template.
            return ActionResult.NoValue;
        }

        /// <summary>
        /// Creates a bank transaction from the given field set and sub-field sets, optionally attaching an associated file
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="connection_settings">The connection settings</param>
        /// <param name="upload_settings">The upload settings</param>
        /// <param name="upload_field_set">The field set to use for the bank transaction</param>
        /// <param name="document_path">The path to the associated file, optional</param>
        /// <param name="index_file_path">The path to the index record file, optional</param>
        /// <param name="document_references">The available document reference collection</param>
        /// <param name="document_info">An optional reference to a document for constructing index records with additional metadata.</param>
        /// <returns>The success of the operation</returns>
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            // The try covers every step, including client creation and parsing, so a conversion
            // error in any field is logged and reported as Failure rather than thrown.
            try
            {
                XeroClient client;

                // Create the API Client to return the Data
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out client))
                {
                    return ActionResult.Failure;
                }

                // Determine whether we should attach the document as well
                bool attachDocument = StringConverter.ConvertToBoolean(upload_field_set.Fields[HeaderFields.AttachDocument].Value);

                // Work with the fieldset to build the Xero specific objects
                var bankTransaction = ParseBankTransactionFields(context, upload_field_set);


                // Receives the failure text from whichever of the two client calls below returned
                // false.
                string actionResultMessage;

                // Upload the Transaction
                if (!client.UploadTransaction(ref bankTransaction, out actionResultMessage))
                {
                    // The upload failed, so no attachment is attempted.
                    context.LogUserErrorMessage(actionResultMessage);
                    return ActionResult.Failure;
                }

                // Attach the file if required
                if (attachDocument && !client.UploadAttachmentFile(AttachmentEndpointType.BankTransactions, bankTransaction.Id, document_path, out actionResultMessage))
                {
                    // The attachment is keyed by bankTransaction.Id, so it can only run after
                    // UploadTransaction, which takes the transaction by ref. If this step fails,
                    // the transaction has already been uploaded, yet the action still returns
                    // Failure.
                    context.LogUserErrorMessage(actionResultMessage);
                    return ActionResult.Failure;
                }

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // Logs the full exception at Error level, then shows the user only its message.
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Convert an PriraTor field set into a Xero BankTransaction.
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="field_set">The field set containing one field set to create BankTransaction from</param>
        /// <returns>The new BankTransaction</returns>
        private static BankTransaction ParseBankTransactionFields(IContext context, IFieldSet field_set)
        {
            context.LogDebugMessage(LogLevel.Trace, "Parsing header fields");

            // Process header fields
            var bankTransaction = new BankTransaction();
            // Defaults used when the matching header field is empty, since empty values are
            // skipped below. The empty LineItems list lets the line item loop append without a
            // null check.
            bankTransaction.LineAmountTypes = LineAmountType.Inclusive;
            bankTransaction.Type = BankTransactionType.Receive;
            bankTransaction.Status = BankTransactionStatus.Authorised;
            bankTransaction.LineItems = new List<LineItem>();

            // Only fields with a non-empty value are applied. Names without a case, such as Attach
            // Document, fall through to default and are ignored here.
            foreach (var field in field_set.BuiltinFields)
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    switch (field.Name)
                    {
                        case HeaderFields.Type:
                            // The field holds the list text ("RECEIVE" or "SPEND"), which
                            // TransactionTypeNames.ToEnum maps to the enum.
                            bankTransaction.Type = TransactionTypeNames.ToEnum(field.Value);
                            break;
                        case HeaderFields.StatusCode:
                            bankTransaction.Status = TransactionStatusNames.ToEnum(field.Value);
                            break;
                        case HeaderFields.ContactId:
                            // Only the Id is set on the contact, so the contact is referenced by
                            // Guid alone.
                            bankTransaction.Contact = new Contact() { Id = StringConverter.ConvertToGuid(field.Value) };
                            break;
                        case HeaderFields.CurrencyCode:
                            bankTransaction.CurrencyCode = field.Value;
                            break;
                        case HeaderFields.CurrencyRate:
                            bankTransaction.CurrencyRate = StringConverter.ConvertToDecimal(field.Value);
                            break;
                        case HeaderFields.BankAccount:
                            // A Guid string becomes the account Id, and any other text becomes the
                            // account Code.
                            bankTransaction.BankAccount = AccountLinkFromFieldValue(field.Value);
                            break;
                        case HeaderFields.IsReconciled:
                            bankTransaction.IsReconciled = StringConverter.ConvertToBoolean(field.Value);
                            break;
                        case HeaderFields.Url:
                            bankTransaction.Url = field.Value;
                            break;
                        case HeaderFields.Reference:
                            bankTransaction.Reference = field.Value;
                            break;
                        case HeaderFields.Date:
                            bankTransaction.Date = StringConverter.ConvertToDate(field.Value);
                            break;
                        case HeaderFields.NetTotal:
                            // Field names map to differently named properties: Net Total goes to
                            // SubTotal, Tax Total to TotalTax, and Gross Total to Total.
                            bankTransaction.SubTotal = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case HeaderFields.TaxTotal:
                            bankTransaction.TotalTax = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case HeaderFields.GrossTotal:
                            bankTransaction.Total = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case HeaderFields.IsTaxInclusive:
                            // Overrides the Inclusive default set above. False gives Exclusive,
                            // and an empty field keeps Inclusive.
                            bankTransaction.LineAmountTypes = StringConverter.ConvertToBoolean(field.Value) ? LineAmountType.Inclusive : LineAmountType.Exclusive;
                            break;
                        default:
                            break;
                    }
                }
            }

            // Process line items
            context.LogDebugMessage(LogLevel.Trace, "Parsing line items");
            // Children are processed in the order given by NaturalComparer on their names, and
            // appended to LineItems in that order.
            foreach (var current in field_set.BuiltinFieldSets[HeaderFields.LineItems].FieldSets.OrderBy(i => i.Name, new NaturalComparer()))
            {
                // Ignored children are skipped with a trace message and add no line item.
                if (current.IsIgnored)
                {
                    context.LogDebugMessage(LogLevel.Trace, "Skipping '" + current.Name + "', field set is ignored");
                }
                else if (current.Definition.TemplateName != Templates.LineItem)
                {
                    // A child not built from the Line Item template is skipped with a warning
                    // rather than failing the upload.
                    context.LogDebugMessage(LogLevel.Warn, "Skipping '" + current.Name + "', field set should be derived from template '" + Templates.LineItem + "'");
                }
                else
                {
                    context.LogDebugMessage(LogLevel.Trace, "Processing '" + current.Name + "'");
                    // Each accepted child becomes one LineItem, so the line count equals the
                    // number of accepted children.
                    var item_to_upload = ParseLineItemFields(context, current);
                    bankTransaction.LineItems.Add(item_to_upload);
                }
            }

            return bankTransaction;
        }

        /// <summary>
        /// Convert an PriraTor field set into a Xero (BankTransaction) LineItem.
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="field_set">The field set containing a field set to create a line item from</param>
        /// <returns>The new LineItem</returns>
        private static LineItem ParseLineItemFields(IContext context, IFieldSet field_set)
        {
            // Process line item fields
            var lineItem = new LineItem();
            // As with the header, empty values are skipped, leaving those LineItem properties at
            // their defaults.
            foreach (var field in field_set.BuiltinFields)
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    switch (field.Name)
                    {
                        case LineFields.AccountCode:
                            lineItem.AccountCode = field.Value;
                            break;
                        case LineFields.Description:
                            lineItem.Description = field.Value;
                            break;
                        case LineFields.Total:
                            // The line's "Total" field fills LineAmount, and "Tax Rate" below
                            // fills TaxType, matching the value stored by BrowseStaticFieldValue.
                            lineItem.LineAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        case LineFields.TaxRate:
                            lineItem.TaxType = field.Value;
                            break;
                        case LineFields.ItemCode:
                            lineItem.ItemCode = field.Value;
                            break;
                        case LineFields.Quantity:
                            lineItem.Quantity = StringConverter.ConvertToDecimal(field.Value);
                            break;
                        case LineFields.UnitAmount:
                            lineItem.UnitAmount = StringConverter.ConvertToCurrency(field.Value);
                            break;
                        default:
                            break;
                    }
                }
            }

            // When the Tracking Categories set is ignored, the line gets no tracking at all.
            if (!field_set[LineFields.TrackingCategories].IsIgnored)
            {
                foreach (var current in field_set.FieldSets[LineFields.TrackingCategories].Fields)
                {
                    // Categories with empty values are skipped. This never adds an entry with a
                    // blank option.
                    if (string.IsNullOrEmpty(current.Value))
                    {
                        continue;
                    }

                    var tracking = new ItemTrackingCategory()
                    {
                        Name = current.Name,
                        Option = current.Value
                    };

                    // Tracking is created on the first non-empty category, so a line without
                    // categories keeps Tracking null instead of an empty collection.
                    lineItem.Tracking = lineItem.Tracking ?? new ItemTracking();

                    context.LogDebugMessage(LogLevel.Trace, "Adding tracking category '" + tracking.Name + "' option '" + tracking.Option + "'");
                    // Entries are added in the order the fields appear in the Tracking Categories
                    // set.
                    lineItem.Tracking.Add(tracking);
                }
            }

            return lineItem;
        }

        /// <summary>
        /// Converts a string to a Xero Account that can be either a Guid or Code - i.e. an AccountLink
        /// </summary>
        /// <param name="field_value">The field value to convert</param>
        /// <returns>The new Xero Account</returns>
        private static Account AccountLinkFromFieldValue(string field_value)
        {
            // For example, "200" fails Guid.TryParse and sets Code, while a hyphenated Guid string
            // sets only Id. The caller never passes an empty value, because empty fields are
            // skipped.
            var link = new Account();
            Guid key = Guid.Empty;
            if (Guid.TryParse(field_value, out key))
            {
                link.Id = key;
            }
            else
            {
                link.Code = field_value;
            }
            return link;
        }

        /// <summary>
        /// Template name that GetBuiltinUploadFields registers, and that BrowseStaticFieldValue and
        /// ParseBankTransactionFields compare against.
        /// </summary>
        private static class Templates
        {
            public const string LineItem = "Line Item";
        }

        /// <summary>
        /// These strings are both the names users see and the keys used to declare, browse and
        /// parse header fields. Changing one changes all three together.
        /// </summary>
        private static class HeaderFields
        {
            public const string AttachDocument = "Attach Document";
            public const string Type = "Transaction Type";
            public const string ContactId = "Contact ID";
            public const string BankAccount = "Bank Account";
            public const string IsReconciled = "Is Reconciled";
            public const string Date = "Date";
            public const string Reference = "Reference";
            public const string CurrencyCode = "Currency Code";
            public const string CurrencyRate = "Currency Rate";
            public const string Url = "URL";
            public const string StatusCode = "Status Code";
            public const string IsTaxInclusive = "Is Tax Inclusive";
            public const string NetTotal = "Net Total";
            public const string TaxTotal = "Tax Total";
            public const string GrossTotal = "Gross Total";
            public const string LineItems = "Line Items";
        }

        /// <summary>
        /// Field names inside each Line Item child. Like HeaderFields, they are used for declaring,
        /// browsing and parsing alike.
        /// </summary>
        private static class LineFields
        {
            public const string Description = "Description";
            public const string Quantity = "Quantity";
            public const string UnitAmount = "Unit Amount";
            public const string AccountCode = "Account Code";
            public const string ItemCode = "Item Code";
            public const string TaxRate = "Tax Rate";
            public const string Total = "Total";
            public const string TrackingCategories = "Tracking Categories";
        }
    }
}
