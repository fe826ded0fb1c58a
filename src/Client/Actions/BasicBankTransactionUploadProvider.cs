/*
 * Builds a Xero bank transaction from a mapped upload field set, uploads it, and optionally
 * attaches the source document to it. GetBuiltinUploadFields declares the fields and defaults that
 * the host offers for mapping. BrowseStaticFieldValue fills a single field by letting the user
 * pick from a fixed list or from records fetched through a Xero client. UploadDocument reads the
 * filled field set into the transaction header, then builds the line items in one of two ways: a
 * single line from the "Line:" field values, or one line per row of a CSV index file whose column
 * names those values give. Each browse or upload call creates its own client through the shared
 * connector. The attachment is uploaded only after the transaction upload succeeds, because it
 * uses the transaction Id read back from the object passed by ref.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Data;
using PriraTor.Connectors.Xero.Library;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;

namespace PriraTor.Connectors.Xero.Client.Actions
{
	/// <summary>
	/// Registers the class with the host under this action key and display name.
	/// </summary>
	[ActionDescriptor("BankTransactionBasic", "Bank Transaction (Basic)")]
	internal class BasicBankTransactionUploadProvider : IUploadDocument
	{
		#region Private Constants

		/// <summary>
		/// Flag field that decides whether the uploaded document is attached to the new
		/// transaction; its declared default is "Yes".
		/// </summary>
		private const string ATTACH_DOCUMENT               = "Attach Document";

		/// <summary>
		/// These names must match the names declared in GetBuiltinUploadFields exactly, because
		/// UploadDocument and BrowseStaticFieldValue dispatch on them with string switches.
		/// </summary>
		private const string TYPE_FIELD_NAME               = "Transaction Type";
		private const string CONTACT_ID_FIELD_NAME         = "Contact ID";
		private const string BANK_ACCOUNT_FIELD_NAME       = "Bank Account";
		private const string IS_RECONCILED_FIELD_NAME      = "Is Reconciled";
		private const string DATE_FIELD_NAME               = "Date";
		private const string REFERENCE_FIELD_NAME          = "Reference";
		private const string CURRENCY_CODE_FIELD_NAME      = "Currency Code";
		private const string CURRENCY_RATE_FIELD_NAME      = "Currency Rate";
		private const string URL_FIELD_NAME                = "URL";
		private const string STATUS_CODE_FIELD_NAME        = "Status Code";
		private const string IS_TAX_INCLUSIVE_FIELD_NAME   = "Is Tax Inclusive";
		private const string NET_TOTAL_FIELD_NAME          = "Net Total";
		private const string TAX_TOTAL_FIELD_NAME          = "Tax Total";
		private const string GROSS_TOTAL_FIELD_NAME        = "Gross Total";

		// Line Item field name constants
		private const string LINE_ITEMS_INDEX_PATH_FIELD_NAME  = "Line Items Index Path";

		/// <summary>
		/// A field whose name starts with this prefix becomes a tracking category on the line. The
		/// rest of the name, trimmed, is the category and the field's value is the option. For
		/// example, "Line: Tracking Category: Region" with value "North" gives category "Region"
		/// and option "North".
		/// </summary>
		private const string LINE_TRACKING_CATEGORY_FIELD_PREFIX = "Line: Tracking Category:";
		/// <summary>
		/// Every line field name starts with "Line:". GetTransactionLinesFromIndexFile relies on
		/// that prefix to pick out the fields that name CSV columns.
		/// </summary>
		private const string LINE_DESCRIPTION_FIELD_NAME         = "Line: Description";
		private const string LINE_QUANTITY_FIELD_NAME            = "Line: Quantity";
		private const string LINE_UNIT_AMOUNT_FIELD_NAME         = "Line: Unit Amount";
		private const string LINE_ACCOUNT_CODE_FIELD_NAME        = "Line: Account Code";
		private const string LINE_ITEM_CODE_FIELD_NAME           = "Line: Item Code";
		private const string LINE_TAX_RATE_FIELD_NAME            = "Line: Tax Rate";
		private const string LINE_TOTAL_FIELD_NAME               = "Line: Total";

		// Field type constants
		private const string BOOLEAN_FIELD_TYPE  = "Boolean";
		/// <summary>
		/// Type names used both as a field's single type and in the full list offered for
		/// user-added fields.
		/// </summary>
		private const string CURRENCY_FIELD_TYPE = "Currency";
		private const string DATE_FIELD_TYPE     = "Date";
		private const string DECIMAL_FIELD_TYPE  = "Decimal";
		private const string GUID_FIELD_TYPE     = "Guid";
		private const string STRING_FIELD_TYPE   = "String";

		#endregion

		#region Private Fields

		/// <summary>
		/// Used on every browse and upload call to create a fresh Xero client from the connection
		/// settings.
		/// </summary>
		private Connector _connector;

		/// <summary>
		/// Single-element arrays passed as a built-in field's allowed types, so each of those
		/// fields accepts exactly one type.
		/// </summary>
		private string[] BOOLEAN_FIELD_TYPES  = new string[] { BOOLEAN_FIELD_TYPE };
		private string[] CURRENCY_FIELD_TYPES = new string[] { CURRENCY_FIELD_TYPE };
		private string[] DATE_FIELD_TYPES     = new string[] { DATE_FIELD_TYPE };
		private string[] DECIMAL_FIELD_TYPES  = new string[] { DECIMAL_FIELD_TYPE };
		private string[] GUID_FIELD_TYPES     = new string[] { GUID_FIELD_TYPE };
		private string[] STRING_FIELD_TYPES   = new string[] { STRING_FIELD_TYPE };

		/// <summary>
		/// Types offered for fields the user adds under arbitrary names.
		/// </summary>
		private string[] FIELD_TYPES = new string[] { STRING_FIELD_TYPE, BOOLEAN_FIELD_TYPE, CURRENCY_FIELD_TYPE, DATE_FIELD_TYPE, DECIMAL_FIELD_TYPE, GUID_FIELD_TYPE };

		#endregion

		#region Constructors

		internal BasicBankTransactionUploadProvider(Connector connector)
		{
			_connector = connector;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds nothing and reports success, so the action uses only the connector's standard
		/// settings.
		/// </summary>
		public bool SettingDefinitions(IContext context, ISettings setting_definitions)
		{
			// We only need the standard Xero settings
			return true;
		}

		/// <summary>
		/// Declares each built-in field with its default value and single allowed type. Transaction
		/// Type (default RECEIVE) and Status Code (default AUTHORISED) are the only fields marked
		/// Required.
		/// </summary>
		public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
		{
			// Lets users add fields under their own names. No tracking fields are declared here,
			// so "Line: Tracking Category:" fields can exist only this way.
			upload_field_set.AllowArbitraryFieldNameEntry = true;

			upload_field_set.AvailableFieldTypes = FIELD_TYPES;

			upload_field_set.AddField(TYPE_FIELD_NAME         , "RECEIVE"  , true     , STRING_FIELD_TYPES             , STRING_FIELD_TYPE, 0, 0 , ValueRequiredTypes.Required   , true);
			upload_field_set.AddField(CONTACT_ID_FIELD_NAME   , ""         , false    , GUID_FIELD_TYPES               , GUID_FIELD_TYPE  , 0, 38, ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField(BANK_ACCOUNT_FIELD_NAME , ""         , false    , STRING_FIELD_TYPES             , STRING_FIELD_TYPE, 0, 0 , ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField(IS_RECONCILED_FIELD_NAME, ""         , false    , BOOLEAN_FIELD_TYPES            , BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(DATE_FIELD_NAME         , ""         , false    , DATE_FIELD_TYPES               , DATE_FIELD_TYPE  , 0, 0 , ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(REFERENCE_FIELD_NAME    , ""         , false    , STRING_FIELD_TYPES             , STRING_FIELD_TYPE, 0, 0 , ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(CURRENCY_CODE_FIELD_NAME, ""         , false    , STRING_FIELD_TYPES             , STRING_FIELD_TYPE, 0, 0 , ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField(CURRENCY_RATE_FIELD_NAME, ""         , false    , DECIMAL_FIELD_TYPES            , DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(URL_FIELD_NAME          , ""         , false    , STRING_FIELD_TYPES             , STRING_FIELD_TYPE, 0, 0 , ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(STATUS_CODE_FIELD_NAME  , "AUTHORISED", true     , STRING_FIELD_TYPES             , STRING_FIELD_TYPE, 0, 0 , ValueRequiredTypes.Required   , true);

			upload_field_set.AddField(IS_TAX_INCLUSIVE_FIELD_NAME,    ""       , false, BOOLEAN_FIELD_TYPES             , BOOLEAN_FIELD_TYPE , 0, 0, ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(NET_TOTAL_FIELD_NAME       ,    ""       , false, CURRENCY_FIELD_TYPES            , CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(TAX_TOTAL_FIELD_NAME       ,    ""       , false, CURRENCY_FIELD_TYPES            , CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(GROSS_TOTAL_FIELD_NAME     ,    ""       , false, CURRENCY_FIELD_TYPES            , CURRENCY_FIELD_TYPE, 0, 0, ValueRequiredTypes.NotRequired, false);

			upload_field_set.AddField(ATTACH_DOCUMENT            ,   "Yes"     , true , BOOLEAN_FIELD_TYPES             , BOOLEAN_FIELD_TYPE , 0, 0, ValueRequiredTypes.NotRequired, false);

			// Add static Line Item fields - these only take effect if an index file is not specified
			upload_field_set.AddField(LINE_ITEMS_INDEX_PATH_FIELD_NAME, ""       , false, STRING_FIELD_TYPES             , STRING_FIELD_TYPE                , 0, 255, ValueRequiredTypes.NotRequired, false);
			// When Line Items Index Path is filled, the values of these Line fields are read as
			// CSV column headers, not as literal line values.
			upload_field_set.AddField(LINE_DESCRIPTION_FIELD_NAME,      ""       , false, STRING_FIELD_TYPES             , STRING_FIELD_TYPE                , 0, 0  , ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(LINE_QUANTITY_FIELD_NAME,         ""       , false, DECIMAL_FIELD_TYPES            , DECIMAL_FIELD_TYPE               , 0, 0  , ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(LINE_UNIT_AMOUNT_FIELD_NAME,      ""       , false, CURRENCY_FIELD_TYPES           , CURRENCY_FIELD_TYPE              , 0, 0  , ValueRequiredTypes.NotRequired, false);
			upload_field_set.AddField(LINE_ACCOUNT_CODE_FIELD_NAME,     ""       , false, STRING_FIELD_TYPES             , STRING_FIELD_TYPE                , 0, 0  , ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField(LINE_ITEM_CODE_FIELD_NAME,        ""       , false, STRING_FIELD_TYPES             , STRING_FIELD_TYPE                , 0, 0  , ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField(LINE_TAX_RATE_FIELD_NAME,         ""       , false, STRING_FIELD_TYPES             , STRING_FIELD_TYPE                , 0, 0  , ValueRequiredTypes.NotRequired, true);
			upload_field_set.AddField(LINE_TOTAL_FIELD_NAME,            ""       , false, CURRENCY_FIELD_TYPES           , CURRENCY_FIELD_TYPE              , 0, 0  , ValueRequiredTypes.NotRequired, false);

			return ActionResult.Success;
		}

		/// <summary>
		/// No custom fields are added; the field set is the built-in list plus any fields the user
		/// names.
		/// </summary>
		public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
		{
			// We have no custom field names
			return ActionResult.Success;
		}

		/// <summary>
		/// The client is created before the switch, so every case returns Error if it cannot be
		/// built, even the cases that need no data from Xero.
		/// </summary>
		public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
		{
			XeroClient client;

			if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out client))
				return ActionResult.Error;

			switch (field_name)
			{
				// A fixed list of choices. The current value is passed in, and the chosen value is
				// written back through field_value.
				case TYPE_FIELD_NAME:
					List<string> transaction_type_names = new List<string>();

					transaction_type_names.Add("RECEIVE");
					transaction_type_names.Add("SPEND");

					return context.FormTools.ShowChooseFromListForm("Select Transaction Type", "", transaction_type_names, field_value, out field_value, null, context.OwnerWindow);

				case STATUS_CODE_FIELD_NAME:
					List<string> status_names = new List<string>();

					status_names.Add("AUTHORISED");
					status_names.Add("DELETED");

					return context.FormTools.ShowChooseFromListForm("Select Transaction Status Code", "", status_names, field_value, out field_value, null, context.OwnerWindow);

				// The form returns indexes into the displayed options, not the names. The first
				// index is mapped back into the same name-sorted sequence to find the contact. The
				// Id is stored in braces format, which Guid parsing at upload accepts.
				case CONTACT_ID_FIELD_NAME:
					var contacts  = client.GetContacts("", 100, false).OrderBy(c => c.Name);
					var c_options = contacts.Select(c => c.Name);

					IEnumerable<int> indexes;

					ActionResult result = context.FormTools.ShowChooseFromListForm("Select Contact", "", c_options, null, false, out indexes, null, context.OwnerWindow);

					// On cancel or error, field_value is left as it was and the form's result is
					// passed back.
					if (result == ActionResult.Success)
					{
						Contact contact = contacts.ElementAt(indexes.First());

						field_value = contact.Id.ToString("B");
					}

					return result;

				case CURRENCY_CODE_FIELD_NAME:
					var currencies = client.GetCurrencies("", 100, false).OrderBy(c => c.Code).Select(c => c.Code);

					return context.FormTools.ShowChooseFromListForm("Select Currency", "", currencies, field_value, out field_value, null, context.OwnerWindow);

				// The list shows "code - name" but stores the account code. When the account has
				// no code, it stores the Id as a hyphenated GUID instead.
				// AccountLinkFromFieldValue tells the two forms apart by trying to parse a GUID.
				case BANK_ACCOUNT_FIELD_NAME:
					var accounts   = client.GetAccounts("", 100, false).OrderBy(i => i.Code);
					var a_options  = accounts.Select(i => i.Code + " - " + i.Name);

					result = context.FormTools.ShowChooseFromListForm("Select Account", "", a_options, null, false, out indexes, null, context.OwnerWindow);

					if (result == ActionResult.Success)
					{
						Account account = accounts.ElementAt(indexes.First());

						field_value = account.Code ?? account.Id.ToString("D");
					}

					return result;

				// This case stores only the code, with no Id fallback, because the value is
				// written straight into LineItem.AccountCode at upload.
				case LINE_ACCOUNT_CODE_FIELD_NAME:
					var line_accounts = client.GetAccounts("", 100, false).OrderBy(i => i.Code);
					var la_options = line_accounts.Select(i => i.Code + " - " + i.Name);

					result = context.FormTools.ShowChooseFromListForm("Select Account", "", la_options, null, false, out indexes, null, context.OwnerWindow);

					if (result == ActionResult.Success)
					{
						Account account = line_accounts.ElementAt(indexes.First());

						field_value = account.Code;
					}

					return result;

				// Items are listed and sorted by description, but the item code is what gets
				// stored.
				case LINE_ITEM_CODE_FIELD_NAME:
					var items = client.GetItems("", 100, false).OrderBy(i => i.Description);
					var i_options = items.Select(i => i.Description);

					result = context.FormTools.ShowChooseFromListForm("Select Item", "", i_options, null, false, out indexes, null, context.OwnerWindow);

					if (result == ActionResult.Success)
					{
						Item item = items.ElementAt(indexes.First());

						field_value = item.Code;
					}

					return result;

				// Tax rates are listed by name, but the stored value is the rate's TaxType, which
				// becomes the line item's TaxType at upload.
				case LINE_TAX_RATE_FIELD_NAME:
					var tax_rates = client.GetTaxRates("", 100, false).OrderBy(i => i.Name);
					var t_options = tax_rates.Select(i => i.Name);

					result = context.FormTools.ShowChooseFromListForm("Select Tax Rate", "", t_options, null, false, out indexes, null, context.OwnerWindow);

					if (result == ActionResult.Success)
					{
						TaxRate taxRate = tax_rates.ElementAt(indexes.First());

						field_value = taxRate.TaxType;
					}

					return result;

				// Fields with no picker return None.
				default:
					return ActionResult.None;
			}
		}

		/// <summary>
		/// Steps run in this order: create the client, fill the header fields, build the line
		/// items, upload the transaction, then attach the document if asked. Any exception along
		/// the way, such as a failed conversion or a bad CSV, is logged and returned as Error.
		/// </summary>
		public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
		{
			try
			{
				XeroClient client;

				if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.UploadDocument, out client))
					return ActionResult.Error;

				string error_message;

				// Create a transaction record object
				BankTransaction trans = new BankTransaction();

				// These defaults stand whenever the matching field is empty, because the loop
				// below skips empty values. For example, a blank Transaction Type leaves the type
				// as Receive.
				trans.LineAmountTypes = LineAmountType.Inclusive;  // Assume tax inclusive, set correctly later if necessary
				trans.Type = BankTransactionType.Receive;
				trans.Status = BankTransactionStatus.Authorised;

				string lineItemsIndexPath = "";

				// Line fields fall through this switch without a matching case; they are read in a
				// separate pass below. Each field here sets its own property, so field order does
				// not matter.
				foreach (ITargetField field in upload_field_set.Fields)
				{
					context.LogDebugMessage(LogLevel.Trace, "Field '" + field.Name + "' = '" + field.Value + "'");

					if (string.IsNullOrEmpty(field.Value))
						continue;

					switch (field.Name)
					{
						case TYPE_FIELD_NAME:
							trans.Type        = PriraTor.Connectors.Xero.Library.Model.TransactionTypeNames.ToEnum(field.Value);
							break;

						case STATUS_CODE_FIELD_NAME:
							trans.Status      = PriraTor.Connectors.Xero.Library.Model.TransactionStatusNames.ToEnum(field.Value);
							break;

						case CONTACT_ID_FIELD_NAME:
							// The contact reference carries only the Id parsed from the field
							// value, such as the braces form the Contact ID picker stores.
							trans.Contact     = new Contact { Id = StringConverter.ConvertToGuid(field.Value) };
							break;

						case CURRENCY_CODE_FIELD_NAME:
							trans.CurrencyCode = field.Value;
							break;

						case CURRENCY_RATE_FIELD_NAME:
							trans.CurrencyRate = StringConverter.ConvertToDecimal(field.Value);
							break;

						case BANK_ACCOUNT_FIELD_NAME:
							// Becomes a reference by Id or by Code, depending on whether the value
							// parses as a GUID.
							trans.BankAccount = AccountLinkFromFieldValue(field.Value);
							break;

						case IS_RECONCILED_FIELD_NAME:
							trans.IsReconciled = StringConverter.ConvertToBoolean(field.Value);
							break;

						case URL_FIELD_NAME:
							trans.Url          = field.Value;
							break;

						case REFERENCE_FIELD_NAME:
							trans.Reference    = field.Value;
							break;

						case DATE_FIELD_NAME:
							trans.Date         = StringConverter.ConvertToDate(field.Value);
							break;

						case NET_TOTAL_FIELD_NAME:
							trans.SubTotal     = StringConverter.ConvertToCurrency(field.Value);
							break;

						case TAX_TOTAL_FIELD_NAME:
							trans.TotalTax     = StringConverter.ConvertToCurrency(field.Value);
							break;

						case GROSS_TOTAL_FIELD_NAME:
							trans.Total        = StringConverter.ConvertToCurrency(field.Value);
							break;

						case IS_TAX_INCLUSIVE_FIELD_NAME:
							// Overrides the Inclusive default only when the field has a value;
							// "false" switches to Exclusive.
							trans.LineAmountTypes = StringConverter.ConvertToBoolean(field.Value) ? LineAmountType.Inclusive : LineAmountType.Exclusive;
							break;

						// Line Items field names
						case LINE_ITEMS_INDEX_PATH_FIELD_NAME:
							lineItemsIndexPath = field.Value;
							break;
					}
				}

				// A blank or whitespace-only path means a single line built from the field values.
				// Otherwise the path is resolved with the uploaded document's directory as its
				// base.
				if (string.IsNullOrWhiteSpace(lineItemsIndexPath))
				{
					context.LogDebugMessage(LogLevel.Trace, "Extracting transaction line from upload fields");

					trans.LineItems = GetTransactionLineFromUploadFields(context, upload_field_set.Fields);
				}
				else
				{
					lineItemsIndexPath = FileSystemUtil.GetFullPath(lineItemsIndexPath, System.IO.Path.GetDirectoryName(document_path));

					context.LogDebugMessage(LogLevel.Trace, "Extracting transaction line(s) from line items index file");

					trans.LineItems = GetTransactionLinesFromIndexFile(context, upload_field_set.Fields, lineItemsIndexPath);
				}

				// Read straight from the field set rather than in the loop above, so an empty
				// value also goes through the boolean conversion.
				bool attach_file = StringConverter.ConvertToBoolean(upload_field_set.Fields[ATTACH_DOCUMENT].Value);

				// The transaction is passed by ref, and trans.Id is read from it afterwards for
				// the attachment. If this upload fails, the error is shown to the user and nothing
				// is attached.
				if (!client.UploadTransaction(ref trans, out error_message))
				{
					context.LogUserErrorMessage(error_message);
					return ActionResult.Error;
				}

				if (attach_file)
				{
					// The attachment targets the bank transactions endpoint under the new Id. If
					// it fails, Error is returned, but the transaction upload above has already
					// gone through.
					if (!client.UploadAttachmentFile(AttachmentEndpointType.BankTransactions, trans.Id, document_path, out error_message))
					{
						context.LogUserErrorMessage(error_message);
						return ActionResult.Error;
					}
				}

				return ActionResult.Success;
			}
			catch (Exception ex)
			{
				// The full exception is logged at debug level, while the user sees only its
				// message.
				context.LogException(LogLevel.Debug, ex, false);
				context.LogUserErrorMessage(ex.Message);

				return ActionResult.Error;
			}
		}

		/// <summary>
		/// A value that parses as a GUID becomes a reference by Id; anything else becomes a
		/// reference by Code. For example, "090" gives Code "090", and "{…}" or a hyphenated GUID
		/// gives Id. The two properties are never both set.
		/// </summary>
		private Account AccountLinkFromFieldValue(string field_value)
		{
			Account account_value = new Account();

			Guid account_id = Guid.Empty;

			if (Guid.TryParse(field_value, out account_id))
				account_value.Id = account_id;
			else
				account_value.Code = field_value;

			return account_value;
		}

		/// <summary>
		/// Always returns a list with exactly one line. If no line field has a value, that line is
		/// an empty LineItem.
		/// </summary>
		private List<LineItem> GetTransactionLineFromUploadFields(IContext context, IFieldsView<ITargetField> upload_fields)
		{
			// Create a line item record object
			LineItem currentLineItem = new LineItem();

			foreach (ITargetField field in upload_fields)
			{
				// An empty value leaves the property unset, which is how an optional line field
				// stays out of the line.
				if (!string.IsNullOrEmpty(field.Value))
				{
					switch (field.Name)
					{
						case LINE_ACCOUNT_CODE_FIELD_NAME:
							currentLineItem.AccountCode             = field.Value;
							break;

						case LINE_DESCRIPTION_FIELD_NAME:
							currentLineItem.Description             = field.Value;
							break;

						case LINE_TOTAL_FIELD_NAME:
							currentLineItem.LineAmount              = StringConverter.ConvertToCurrency(field.Value);
							break;

						case LINE_TAX_RATE_FIELD_NAME:
							currentLineItem.TaxType                 = field.Value;
							break;

						case LINE_ITEM_CODE_FIELD_NAME:
							currentLineItem.ItemCode                = field.Value;
							break;

						case LINE_QUANTITY_FIELD_NAME:
							currentLineItem.Quantity                = StringConverter.ConvertToDecimal(field.Value);
							break;

						case LINE_UNIT_AMOUNT_FIELD_NAME:
							currentLineItem.UnitAmount              = StringConverter.ConvertToCurrency(field.Value);
							break;

						default:
							// The prefix check ignores case using the current culture. Any other
							// field name that falls through here, including header fields, is
							// ignored.
							if (field.Name.StartsWith(LINE_TRACKING_CATEGORY_FIELD_PREFIX, StringComparison.CurrentCultureIgnoreCase))
							{
								var tracking = new ItemTrackingCategory();

								tracking.Name = field.Name.Substring(LINE_TRACKING_CATEGORY_FIELD_PREFIX.Length).Trim();
								tracking.Option = field.Value;

								// The tracking collection is created only when the first tracking
								// field is found, so lines without tracking keep it null.
								if (currentLineItem.Tracking == null)
									currentLineItem.Tracking = new ItemTracking();

								context.LogDebugMessage(LogLevel.Trace, "Adding tracking category '" + tracking.Name + "' option '" + tracking.Option + "'");

								currentLineItem.Tracking.Add(tracking);
							}
							break;
					}
				}
			}

			return new List<LineItem> { currentLineItem };
		}

		/// <summary>
		/// Row 0 is the header and each later row becomes one line. The mapped field values are
		/// column names looked up in every row, so a single mapping serves all rows.
		/// </summary>
		private List<LineItem> GetTransactionLinesFromIndexFile(IContext context, IFieldsView<ITargetField> upload_fields, string index_file_path)
		{
			// Create a line items collection object
			List<LineItem> lineItems = new List<LineItem>();

			// Open index file and iterate looking for line item details
			CsvReader line_items_csv = CsvReader.Open(index_file_path, true, true, true, context);

			// A file with only a header, or one that is empty, throws. The catch in UploadDocument
			// then turns this into a user error and an Error result.
			if (line_items_csv.LineCount <= 1)
				throw new Exception("CSV processing requires a header row and at least 1 line data row");

			// Have a few fields, process them
			ITargetField[] line_item_upload_fields = upload_fields.Where(i => i.Name.StartsWith("Line:") && !string.IsNullOrEmpty(i.Value)).ToArray();

			// Only "Line:" fields with a non-empty value take part; Line Items Index Path does not
			// match that prefix. For example, "Line: Total" mapped to "Amount" reads each row's
			// Amount cell as the line total.
			for (int l = 1; l < line_items_csv.LineCount; l++)
			{
				// Create a line item record object
				LineItem currentLineItem = new LineItem();

				// Each row gets a new LineItem, so values from one row never carry over into the
				// next.
				var line_data = line_items_csv[l];

				context.LogDebugMessage(LogLevel.Trace, "Processing CSV line {0}", l);

				foreach (ITargetField field in line_item_upload_fields)
				{
					var column_value = line_data.GetColumnValue(field.Value);

					// An empty cell leaves the property unset for that row only; the same column
					// may fill it on other rows.
					if (!string.IsNullOrEmpty(column_value))
					{
						switch (field.Name)
						{
							case LINE_ACCOUNT_CODE_FIELD_NAME:
								currentLineItem.AccountCode             = column_value;
								break;

							case LINE_DESCRIPTION_FIELD_NAME:
								currentLineItem.Description             = column_value;
								break;

							case LINE_TOTAL_FIELD_NAME:
								currentLineItem.LineAmount              = StringConverter.ConvertToCurrency(column_value);
								break;

							case LINE_TAX_RATE_FIELD_NAME:
								currentLineItem.TaxType                 = column_value;
								break;

							case LINE_ITEM_CODE_FIELD_NAME:
								currentLineItem.ItemCode                = column_value;
								break;

							case LINE_QUANTITY_FIELD_NAME:
								currentLineItem.Quantity                = StringConverter.ConvertToDecimal(column_value);
								break;

							case LINE_UNIT_AMOUNT_FIELD_NAME:
								currentLineItem.UnitAmount              = StringConverter.ConvertToCurrency(column_value);
								break;

							default:
								// Tracking fields work as in the single-line case, except the
								// option comes from the row's cell instead of the field value.
								if (field.Name.StartsWith(LINE_TRACKING_CATEGORY_FIELD_PREFIX, StringComparison.CurrentCultureIgnoreCase))
								{
									var tracking = new ItemTrackingCategory();

									tracking.Name = field.Name.Substring(LINE_TRACKING_CATEGORY_FIELD_PREFIX.Length).Trim();
									tracking.Option = column_value;

									if (currentLineItem.Tracking == null)
										currentLineItem.Tracking = new ItemTracking();

									context.LogDebugMessage(LogLevel.Trace, "Adding tracking category '" + tracking.Name + "' option '" + tracking.Option + "'");

									currentLineItem.Tracking.Add(tracking);
								}
								break;
						}
					}
				}

				// Add line item to collection of line items
				lineItems.Add(currentLineItem);
			}

			// Lines are returned in file order, one per data row, including rows whose mapped
			// cells were all empty.
			return lineItems;
		}

		#endregion
	}
}
