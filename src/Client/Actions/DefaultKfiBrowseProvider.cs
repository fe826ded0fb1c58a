/*
 * Defines a field-lookup action against the Xero accounting API: it declares per-field settings,
 * then fills a field's display and output values from Xero records. SettingDefinitions registers
 * the settings and hooks OnBrowseSetting, which lets the user pick property placeholders for the
 * two format settings. ShowBrowseDialog and GetFieldValues both create an API client, turn the
 * field settings into a LookupSettings through ParseLookupParameters, and hand it to
 * PerformFieldBrowseOrLookup. That method runs an optional primary query, falls back to a full
 * search, a drop-down list or a modal search form, and writes results through
 * ReplaceValuesWithSelectedItems. Each result is formatted by replacing {Property} tokens with
 * values read from the selected object.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using PriraTor.Connectors.Xero.Library;

namespace PriraTor.Connectors.Xero.Client.Actions
{
    [ActionDescriptor("", "")]
    internal class DefaultKfiBrowseProvider : IKfiBrowse
    {
        /// <summary>
        /// The Description strings, not the member names, are what the list settings offer and
        /// store; ParseLookupParameters turns the stored description back into the enum, so
        /// changing a description changes what saved settings must contain.
        /// </summary>
        enum PrimaryQueryResultTypes
        {
            [Description("First Item")]
            FirstItem,
            [Description("All Items")]
            AllItems
        }

        enum PrimaryQueryFallbackActions
        {
            [Description("Ignore")]
            Ignore,
            [Description("Show Available Items")]
            ShowAvailableItems
        }

        enum ExistingValueActions
        {
            [Description("Keep Existing")]
            KeepExisting,
            [Description("Replace Existing")]
            ReplaceExisting,
            [Description("Show Available Items")]
            ShowAvailableItems
        }
        
        /// <summary>
        /// Setting IDs used both to declare the settings and to read them back from
        /// kfi_field_settings; the two sides must use the same string.
        /// </summary>
        const string BROWSE_MODE = "BrowseMode";
        const string PRIMARY_QUERY = "PrimaryQuery";
        const string PRIMARY_QUERY_RESULT_TYPE = "PrimaryQueryResultType";
        const string PRIMARY_QUERY_FALLBACK_ACTION = "PrimaryQueryFallbackAction";
        const string EXISTING_VALUE_ACTION = "ExistingValueAction";
        const string DISPLAY_VALUE_FORMAT = "DisplayValueFormat";
        const string HIDDEN_VALUE_FORMAT = "HiddenValueFormat";
        const string DISPLAY_AS_LIST = "DisplayAsList";
        const string USE_CACHING = "UseCaching";
        const string SEARCH_FORM_POSITION = "SearchFormPosition";
        const string CONTACT_FORM_POSITION = "ContactFormPosition";
        /// <summary>
        /// Browse mode values are both the list items offered in the Browse Mode setting and the
        /// case labels matched in OnBrowseSetting and ParseLookupParameters, so renaming one
        /// changes which saved mode values are recognised.
        /// </summary>
        const string SELECT_ACCOUNT = "Select Account";
        const string SELECT_CONTACT = "Select Contact";
        const string SELECT_CURRENCY = "Select Currency";
        const string SELECT_INVENTORY_ITEM = "Select Inventory Item";
        const string SELECT_INVOICE = "Select Invoice";
        const string SELECT_PURCHASE_ORDER = "Select Purchase Order";
        const string SELECT_TAX_RATE = "Select Tax Rate";
        const string SELECT_TRACKING_CATEGORY = "Select Tracking Category";
        const string SELECT_TRACKING_CATEGORY_OPTION = "Select Tracking Category Options";

        /// <summary>
        /// Kept only to create a fresh XeroClient on each ShowBrowseDialog or GetFieldValues call.
        /// </summary>
        Connector _connector;
        /// <summary>
        /// Order here is the order shown in the Browse Mode list.
        /// </summary>
        readonly string[] BROWSE_MODES = new[] { SELECT_ACCOUNT, SELECT_CONTACT, SELECT_CURRENCY, SELECT_INVENTORY_ITEM,
            SELECT_INVOICE, SELECT_PURCHASE_ORDER, SELECT_TAX_RATE, SELECT_TRACKING_CATEGORY, SELECT_TRACKING_CATEGORY_OPTION};
        
        internal DefaultKfiBrowseProvider(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// Declares every field setting with its default, then subscribes OnBrowseSetting so the
        /// browse button on the format settings opens a placeholder picker; the method always
        /// reports success.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            // Each enum is turned into its Description strings so the list settings show and store
            // readable text, e.g. PrimaryQueryResultTypes yields "First Item" and "All Items".
            var result_types = System.Enum.GetValues(typeof(PrimaryQueryResultTypes)).Cast<PrimaryQueryResultTypes>().Select(i => EnumUtil.GetDescription(i));
            var fallback_actions = System.Enum.GetValues(typeof(PrimaryQueryFallbackActions)).Cast<PrimaryQueryFallbackActions>().Select(i => EnumUtil.GetDescription(i));
            var existing_value_actions = System.Enum.GetValues(typeof(ExistingValueActions)).Cast<ExistingValueActions>().Select(i => EnumUtil.GetDescription(i));
                        
            // Defaults to account lookup when the user has not chosen a mode.
            setting_definitions.AddListSetting(BROWSE_MODE, "Browse Mode", "Select the browse mode to use when F3 is pressed on this field",
                ConnectorEditModes.Local, SELECT_ACCOUNT, BROWSE_MODES);
            
            // The query text may hold context placeholders; ParseLookupParameters passes it
            // through context.ReplacePlaceholders before it is run.
            setting_definitions.AddTextSetting(PRIMARY_QUERY, "Primary Query", "Specify a LINQ Where clause to be used to find one or more objects of the specified lookup type. The following query can be used to lookup a supplier by ABN where Field1 contains the ABN number: \"TaxNumber != NULL and TaxNumber.Replace(\" \",\"\") = \"<<F1>>\"\".");
            setting_definitions.AddListSetting(PRIMARY_QUERY_RESULT_TYPE, "Query Result Type", "Select return type for search results", ConnectorEditModes.Local, EnumUtil.GetDescription(PrimaryQueryResultTypes.FirstItem), result_types);
            setting_definitions.AddListSetting(PRIMARY_QUERY_FALLBACK_ACTION, "Query Fallback Action", "Select fallback action to use when primary query has no results", ConnectorEditModes.Local, EnumUtil.GetDescription(PrimaryQueryFallbackActions.Ignore), fallback_actions);
            setting_definitions.AddListSetting(EXISTING_VALUE_ACTION, "Existing Value Action", "Select action to use when field already has a value", ConnectorEditModes.Local, EnumUtil.GetDescription(ExistingValueActions.KeepExisting), existing_value_actions);

            // Unchecked by default, so results go to the search form unless the user opts for a
            // drop-down list.
            setting_definitions.AddCheckBoxSetting(DISPLAY_AS_LIST, "Display As List", "Display search results in a drop down list, or leave unchecked to display in search form (default)", "true", "false", false);

            // Default "{Code}" shows an item's Code property; ReplaceValueFormatPlaceholders fills
            // each {Name} token from the selected object.
            setting_definitions.AddTextSetting(DISPLAY_VALUE_FORMAT, "Display Value Format", "Specify the format to use for the display value returned from the selected item (ie. \"AccountNo:{Code}\")", ConnectorTextBoxValidations.None, "{Code}");
            // No default: an empty output format makes FieldReturnsHiddenData report false and
            // leaves hidden_values untouched.
            setting_definitions.AddTextSetting(HIDDEN_VALUE_FORMAT, "Output Value Format", "Specify the format to use for the output value returned from the selected item (ie. \"{ContactID}\")");

            setting_definitions.AddCheckBoxSetting(USE_CACHING, "Use Caching", "Check this to cache data from the server to limit the number of API transactions", "true", "false", true);

            // The two position settings are hidden from the user; their ISetting objects are
            // handed to the search and contact forms' ShowDialog calls.
            setting_definitions.AddTextSetting(SEARCH_FORM_POSITION, "Search Form Position");
            setting_definitions[SEARCH_FORM_POSITION].Visible = false;

            setting_definitions.AddTextSetting(CONTACT_FORM_POSITION, "Contact Form Position");
            setting_definitions[CONTACT_FORM_POSITION].Visible = false;

            setting_definitions.SettingBrowsing += OnBrowseSetting;
            return true;
        }

        /// <summary>
        /// Runs when the user browses any setting but acts only for the two format settings: it
        /// lists the public properties of the Xero model type matching the current browse mode and
        /// appends the chosen ones as {Name} tokens.
        /// </summary>
        void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                if ((e.CurrentSetting.Id == DISPLAY_VALUE_FORMAT) || (e.CurrentSetting.Id == HIDDEN_VALUE_FORMAT))             
                {
                    // Reads the mode from the settings being edited, so the placeholder list
                    // follows whatever mode is selected at that moment, not the saved one.
                    var mode = e.ActionSettings[BROWSE_MODE].Value;
                    System.Type query_object_type = null;
                    // The same mode-to-type mapping as ParseLookupParameters uses for its search
                    // methods; a mode added there needs a case here too, or the picker shows
                    // nothing for it.
                    switch (mode)
                    {
                        case SELECT_ACCOUNT:
                            query_object_type = typeof(global::Xero.Api.Core.Model.Account);
                            break;
                        case SELECT_CONTACT:
                            query_object_type = typeof(global::Xero.Api.Core.Model.Contact);
                            break;
                        case SELECT_CURRENCY:
                            query_object_type = typeof(global::Xero.Api.Core.Model.Currency);
                            break;
                        case SELECT_INVENTORY_ITEM:
                            query_object_type = typeof(global::Xero.Api.Core.Model.Item);
                            break;
                        case SELECT_INVOICE:
                            query_object_type = typeof(global::Xero.Api.Core.Model.Invoice);
                            break;
                        case SELECT_PURCHASE_ORDER:
                            query_object_type = typeof(global::Xero.Api.Core.Model.PurchaseOrder);
                            break;
                        case SELECT_TAX_RATE:
                            query_object_type = typeof(global::Xero.Api.Core.Model.TaxRate);
                            break;
                        case SELECT_TRACKING_CATEGORY:
                            query_object_type = typeof(global::Xero.Api.Core.Model.TrackingCategory);
                            break;
                        case SELECT_TRACKING_CATEGORY_OPTION:
                            query_object_type = typeof(global::Xero.Api.Core.Model.Option);
                            break;
                    }

                    // An unrecognised mode leaves the type null, so nothing is shown and the
                    // setting keeps its value.
                    if (query_object_type != null)
                    {
                        e.Context.LogDebugMessage(LogLevel.Debug, "Getting object type properties using reflection");
                        // DeclaredOnly limits the list to properties declared on the model type
                        // itself, leaving out inherited ones; each becomes a token such as
                        // "{Name}".
                        var placeholder_list = query_object_type.GetProperties(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                            .Select(x => "{" + x.Name + "}");
                        if (e.Context.FormTools.ShowChooseFromListForm("Object Properties", query_object_type.Name + " Placeholders", placeholder_list, null, true, out IEnumerable<string> selection, null, e.Context.OwnerWindow) == ActionResult.OK)
                        {
                            // Appends rather than replaces, with no separator: picking {Code} and
                            // {Name} for a value of "AccountNo:" gives "AccountNo:{Code}{Name}".
                            e.NewValue += string.Join("", selection);
                        }
                        else
                        {
                            // Cancelling the picker cancels the browse, so the setting keeps its
                            // previous value.
                            e.Cancel = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                e.Context.LogException(LogLevel.Error, ex);
                e.Context.LogUserErrorMessage(ex.Message);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Reports hidden data exactly when an output format is set, which matches
        /// ReplaceValuesWithSelectedItems writing hidden_values only in that case.
        /// </summary>
        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            returns_hidden_data = !string.IsNullOrEmpty(kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);

            return ActionResult.OK;
        }

        /// <summary>
        /// The Display As List checkbox picks between a list field and a plain text field;
        /// PerformFieldBrowseOrLookup uses the same flag to return all items without a form.
        /// </summary>
        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = kfi_field_settings[DISPLAY_AS_LIST].Checked ? KfiFieldTypes.List : KfiFieldTypes.Text;

            return ActionResult.OK;
        }

        /// <summary>
        /// Same path as GetFieldValues; only the prefix of the error message differs. Client
        /// creation failure and any exception both yield ConnectorError.
        /// </summary>
        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            try
            {
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.KfiBrowse, out XeroClient client))
                {
                    return ActionResult.ConnectorError;
                }
           
                // Settings are parsed on every call, so changes take effect without a restart, and
                // the search delegates are bound to the client just created.
                var lookup_parameters = ParseLookupParameters(context, kfi_field_settings, client);
                return PerformFieldBrowseOrLookup(context, client, lookup_parameters, display_values, hidden_values);
            }
            catch (System.Exception e)
            {
                context.LogException(LogLevel.Error, e);
                context.LogUserErrorMessage("ShowBrowseDialog Ex: " + e.Message);
                return ActionResult.ConnectorError;
            }
        }

        /// <summary>
        /// Shares the browse path with ShowBrowseDialog, so the same existing-value and query rules
        /// decide whether a form is shown here too.
        /// </summary>
        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            try
            {
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.KfiBrowse, out XeroClient client))
                {
                    return ActionResult.ConnectorError;
                }

                var lookup_parameters = ParseLookupParameters(context, kfi_field_settings, client);
                return PerformFieldBrowseOrLookup(context, client, lookup_parameters, display_values, hidden_values);
            }
            catch (System.Exception e)
            {
                context.LogException(LogLevel.Error, e);
                context.LogUserErrorMessage("GetFieldValues Ex: " + e.Message);
                return ActionResult.ConnectorError;
            }
        }

        /// <summary>
        /// Typed search signature of the client's Get methods; max_results and use_cache are
        /// forwarded unchanged.
        /// </summary>
        delegate List<T> SearchDelegate<T>(string linq_where_clause, int max_results, bool use_cache);

        /// <summary>
        /// Adapts a typed search method to the form's untyped two-argument delegate by binding
        /// use_cache and casting each result to object; each call yields a new list.
        /// </summary>
        static XeroPlugin.Forms.Search_Form.SearchDelegate WrapSearchDelegate<T>(SearchDelegate<T> generic_search_delegate, bool use_cache)
        {
            return (linq_where_clause, max_results) =>
            {
                var list = generic_search_delegate(linq_where_clause, max_results, use_cache);

                return list.Cast<object>().ToList();
            };
        }

        /// <summary>
        /// Field settings resolved into values and delegates for one lookup; built by
        /// ParseLookupParameters and read by PerformFieldBrowseOrLookup.
        /// </summary>
        class LookupSettings
        {
            public string Title { get; set; }
            public string PrimaryQuery { get; set; }
            /// <summary>
            /// Used both for the primary query and the fall-back full search, and wired into the
            /// search form for the user's own searches.
            /// </summary>
            public XeroPlugin.Forms.Search_Form.SearchDelegate SearchMethod { get; set; }
            public XeroPlugin.Forms.SearchFormColumnCollection SearchColumns { get; set; }
            public XeroPlugin.Forms.SearchFormColumnCollection DisplayColumns { get; set; }
            public PrimaryQueryResultTypes ResultType { get; set; }
            public PrimaryQueryFallbackActions FallbackAction { get; set; }
            public ExistingValueActions ExistingValueAction { get; set; }
            public bool DisplayAsList { get; set; }
            public string DisplayValueFormat { get; set; }
            public string HiddenValueFormat { get; set; }
            public bool AllowAddItem { get; set; }
            /// <summary>
            /// Only set in contact mode; in other modes it stays null and AllowAddItem stays false.
            /// </summary>
            public XeroPlugin.Forms.Search_Form.AddItemDelegate AddItemMethod { get; set; }
            public ISetting SearchFormPosition { get; set; }
            public ISetting ContactFormPosition { get; set; }
        }

        /// <summary>
        /// Copies the generic settings first, then fills title, search method and columns for the
        /// chosen browse mode; a mode matching no case leaves those members unset.
        /// </summary>
        static LookupSettings ParseLookupParameters(IContext context, ISettings kfi_field_settings, XeroClient client)
        {
            var lookup_parameters = new LookupSettings();

            // Placeholders are resolved here, once per lookup, so the query text run later is
            // already final.
            lookup_parameters.PrimaryQuery = context.ReplacePlaceholders(kfi_field_settings[PRIMARY_QUERY].Value);
            // The stored values are the Description strings offered in SettingDefinitions, so they
            // are parsed back by description.
            lookup_parameters.ResultType = EnumUtil.GetValue<PrimaryQueryResultTypes>(kfi_field_settings[PRIMARY_QUERY_RESULT_TYPE].Value);
            lookup_parameters.FallbackAction = EnumUtil.GetValue<PrimaryQueryFallbackActions>(kfi_field_settings[PRIMARY_QUERY_FALLBACK_ACTION].Value);
            lookup_parameters.ExistingValueAction = EnumUtil.GetValue<ExistingValueActions>(kfi_field_settings[EXISTING_VALUE_ACTION].Value);
            lookup_parameters.DisplayValueFormat = kfi_field_settings[DISPLAY_VALUE_FORMAT].Value;
            lookup_parameters.HiddenValueFormat = kfi_field_settings[HIDDEN_VALUE_FORMAT].Value;
            lookup_parameters.DisplayAsList = kfi_field_settings[DISPLAY_AS_LIST].Checked;
            lookup_parameters.SearchFormPosition = kfi_field_settings[SEARCH_FORM_POSITION];
            lookup_parameters.ContactFormPosition = kfi_field_settings[CONTACT_FORM_POSITION];

            var browse_mode = kfi_field_settings[BROWSE_MODE].Value;
            // Applies to every search this lookup makes, since WrapSearchDelegate binds it into
            // SearchMethod.
            var use_cache = kfi_field_settings[USE_CACHING].Checked;

            switch (browse_mode)
            {
                case SELECT_ACCOUNT:
                    lookup_parameters.Title = SELECT_ACCOUNT;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.Account>(client.GetAccounts, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Code", "Code", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.SearchColumns.Add("Name", "Name", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    // Display columns start as a copy of the search columns; some modes then add
                    // extra columns shown but not searched.
                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    break;
                case SELECT_CONTACT:
                    lookup_parameters.Title = SELECT_CONTACT;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.Contact>(client.GetContacts, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Name", "Name", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.SearchColumns.Add("EmailAddress", "Email", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    // Contacts display tax number and customer/supplier flags beyond the
                    // searchable name and email.
                    lookup_parameters.DisplayColumns.Add("TaxNumber", "TaxNumber", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.DisplayColumns.Add("IsCustomer", "Customer", XeroPlugin.Forms.SearchFormColumnTypes.Boolean);
                    lookup_parameters.DisplayColumns.Add("IsSupplier", "Supplier", XeroPlugin.Forms.SearchFormColumnTypes.Boolean);

                    // Contact is the only mode that lets the user create a record from the search
                    // form.
                    lookup_parameters.AllowAddItem = true;
                    // The lambda reads ContactFormPosition when the form calls it; that value was
                    // set above, before the switch.
                    lookup_parameters.AddItemMethod = e => SearchFormAddContact(lookup_parameters.ContactFormPosition, e);
                    break;
                case SELECT_CURRENCY:
                    lookup_parameters.Title = SELECT_CURRENCY;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.Currency>(client.GetCurrencies, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Code", "Code", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    break;
                case SELECT_INVENTORY_ITEM:
                    // Title differs from the mode string, so the dialog reads "Select Item".
                    lookup_parameters.Title = "Select Item";
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.Item>(client.GetItems, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Code", "Code", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.SearchColumns.Add("Description", "Description", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    break;
                case SELECT_INVOICE:
                    lookup_parameters.Title = SELECT_INVOICE;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.Invoice>(client.GetInvoices, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("InvoiceNumber", "Invoice Number", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.SearchColumns.Add("Reference", "Reference", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    // "Contact.Name" is a dotted path into the invoice's contact, not a property
                    // of the invoice itself.
                    lookup_parameters.SearchColumns.Add("Contact.Name", "Contact", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    lookup_parameters.DisplayColumns.Add("SubTotal", "SubTotal", XeroPlugin.Forms.SearchFormColumnTypes.Decimal);
                    lookup_parameters.DisplayColumns.Add("Total", "Total", XeroPlugin.Forms.SearchFormColumnTypes.Decimal);
                    break;
                case SELECT_PURCHASE_ORDER:
                    lookup_parameters.Title = SELECT_PURCHASE_ORDER;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.PurchaseOrder>(client.GetPurchaseOrders, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("PurchaseOrderNumber", "Purchase Order Number", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.SearchColumns.Add("Reference", "Reference", XeroPlugin.Forms.SearchFormColumnTypes.String);
                    lookup_parameters.SearchColumns.Add("Contact.Name", "Contact", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    lookup_parameters.DisplayColumns.Add("SubTotal", "SubTotal", XeroPlugin.Forms.SearchFormColumnTypes.Decimal);
                    lookup_parameters.DisplayColumns.Add("Total", "Total", XeroPlugin.Forms.SearchFormColumnTypes.Decimal);
                    break;
                case SELECT_TAX_RATE:
                    lookup_parameters.Title = SELECT_TAX_RATE;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.TaxRate>(client.GetTaxRates, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Name", "Name", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    // Tax rates show the rate as a decimal column in addition to the name.
                    lookup_parameters.DisplayColumns.Add("DisplayTaxRate", "Tax Rate", XeroPlugin.Forms.SearchFormColumnTypes.Decimal);
                    break;
                case SELECT_TRACKING_CATEGORY:
                    lookup_parameters.Title = SELECT_TRACKING_CATEGORY;
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.TrackingCategory>(client.GetTrackingCategories, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Name", "Name", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    break;
                case SELECT_TRACKING_CATEGORY_OPTION:
                    // Singular title, unlike the plural mode string "Select Tracking Category
                    // Options".
                    lookup_parameters.Title = "Select Tracking Category Option";
                    lookup_parameters.SearchMethod = WrapSearchDelegate<global::Xero.Api.Core.Model.Option>(client.GetTrackingCategoryOptions, use_cache);
                    lookup_parameters.SearchColumns = new XeroPlugin.Forms.SearchFormColumnCollection();
                    lookup_parameters.SearchColumns.Add("Name", "Name", XeroPlugin.Forms.SearchFormColumnTypes.String);

                    lookup_parameters.DisplayColumns = lookup_parameters.SearchColumns.Clone();
                    break;
            }

            return lookup_parameters;
        }
        
        /// <summary>
        /// Decides how a field gets its value. Existing value with KeepExisting returns at once.
        /// Otherwise an optional primary query may settle it; if not, a full search feeds the
        /// drop-down list, or a modal search form lets the user choose. Returns Cancel only when
        /// that form is dismissed.
        /// </summary>
        static ActionResult PerformFieldBrowseOrLookup(IContext context, XeroClient client, LookupSettings lookup_parameters, List<string> display_values, List<string> hidden_values)
        {
            // Only the first display value counts: [""] or an empty list means no existing value,
            // ["C001"] means one exists.
            var has_existing_value = display_values.Any() && !string.IsNullOrEmpty(display_values[0]);
            if (has_existing_value && (lookup_parameters.ExistingValueAction == ExistingValueActions.KeepExisting))
            {
                return ActionResult.OK;
            }

            List<object> primary_query_items = null;
            if (!string.IsNullOrEmpty(lookup_parameters.PrimaryQuery))
            {
                // With an existing value and ShowAvailableItems the query is skipped and control
                // goes straight to the full search; with ReplaceExisting it runs as if the field
                // were empty.
                if (!has_existing_value || (lookup_parameters.ExistingValueAction != ExistingValueActions.ShowAvailableItems))
                {
                    // FirstItem asks for at most 1 result; AllItems passes 0, the same value the
                    // full search below uses.
                    var max_results = (lookup_parameters.ResultType == PrimaryQueryResultTypes.FirstItem) ? 1 : 0;

                    context.LogDebugMessage(LogLevel.Trace, "Executing primary query: " + lookup_parameters.PrimaryQuery);
                    primary_query_items = lookup_parameters.SearchMethod(lookup_parameters.PrimaryQuery, max_results);
                    context.LogDebugMessage(LogLevel.Trace, string.Format("{0} results found", primary_query_items.Count));

                    // Four cases settle the lookup here. 0 results with Ignore clears the field.
                    // Any results with FirstItem take the first. Exactly 1 result with AllItems
                    // takes it. More than 1 with AllItems returns them all when shown as a list.
                    // Everything else falls through.
                    if ((primary_query_items.Count == 0) && (lookup_parameters.FallbackAction == PrimaryQueryFallbackActions.Ignore))
                    {
                        context.LogDebugMessage(LogLevel.Trace, "No items to return");
                        // Writing an empty set clears display_values, and clears hidden_values
                        // when an output format is set.
                        ReplaceValuesWithSelectedItems(context, Enumerable.Empty<object>(), lookup_parameters, display_values, hidden_values);
                        return ActionResult.OK;
                    }
                    else if ((primary_query_items.Count > 0) && (lookup_parameters.ResultType == PrimaryQueryResultTypes.FirstItem))
                    {
                        context.LogDebugMessage(LogLevel.Trace, "Returning first item");
                        // Take(1) also guards against a search returning more than the requested
                        // maximum.
                        ReplaceValuesWithSelectedItems(context, primary_query_items.Take(1), lookup_parameters, display_values, hidden_values);
                        return ActionResult.OK;
                    }
                    else if ((primary_query_items.Count == 1) && (lookup_parameters.ResultType == PrimaryQueryResultTypes.AllItems))
                    {
                        context.LogDebugMessage(LogLevel.Trace, "Returning only item");
                        ReplaceValuesWithSelectedItems(context, primary_query_items, lookup_parameters, display_values, hidden_values);
                        return ActionResult.OK;
                    }
                    else if ((primary_query_items.Count > 1) && (lookup_parameters.ResultType == PrimaryQueryResultTypes.AllItems) && lookup_parameters.DisplayAsList)
                    {
                        context.LogDebugMessage(LogLevel.Trace, "Returning all items");
                        ReplaceValuesWithSelectedItems(context, primary_query_items, lookup_parameters, display_values, hidden_values);
                        return ActionResult.OK;
                    }
                }
            }

            // Null means the primary query was absent or skipped; an empty list means it found
            // nothing and the fallback is ShowAvailableItems. Both get a full search with an empty
            // clause.
            if ((primary_query_items == null) || (primary_query_items.Count == 0))
            {
                context.LogDebugMessage(LogLevel.Trace, "Executing search for all items");
                primary_query_items = lookup_parameters.SearchMethod("", 0);
                context.LogDebugMessage(LogLevel.Trace, string.Format("{0} results found", primary_query_items.Count));
            }

            // In list mode every item found is returned for the drop-down and no form is opened.
            if (lookup_parameters.DisplayAsList)
            {
                context.LogDebugMessage(LogLevel.Trace, "Returning all items");
                ReplaceValuesWithSelectedItems(context, primary_query_items, lookup_parameters, display_values, hidden_values);
                return ActionResult.OK;
            }

            // The form is disposed after use; its handlers come from LookupSettings, so searches
            // in the form use the same client and cache setting.
            using (var search_form = new XeroPlugin.Forms.Search_Form())
            {
                search_form.SearchColumns.AddRange(lookup_parameters.SearchColumns);
                search_form.DisplayColumns.AddRange(lookup_parameters.DisplayColumns);
                search_form.SearchHandler += lookup_parameters.SearchMethod;
                // AddItemMethod is null outside contact mode; adding null to the event adds no
                // handler.
                search_form.AddItemHandler += lookup_parameters.AddItemMethod;


                // The hidden position setting is passed in so the form can use its stored
                // position.
                if (search_form.ShowDialog(context, lookup_parameters.SearchFormPosition, client, lookup_parameters.Title, lookup_parameters.AllowAddItem, false, context.OwnerWindow,
                    out object selected_value) == System.Windows.Forms.DialogResult.OK)
                {
                    context.LogDebugMessage(LogLevel.Trace, "Returning user selection");
                    // A single selection becomes one display value and, when an output format is
                    // set, one hidden value.
                    ReplaceValuesWithSelectedItems(context, new[] { selected_value }, lookup_parameters, display_values, hidden_values);
                    return ActionResult.OK;
                }
            }

            // Dismissing the form leaves display_values and hidden_values unchanged.
            return ActionResult.Cancel;
        }

        /// <summary>
        /// Opens the contact form for the search form's add-item request; on OK the new contact is
        /// handed back through e.NewItem and true tells the search form an item was added.
        /// </summary>
        static bool SearchFormAddContact(ISetting form_position, XeroPlugin.Forms.Search_Form.AddItemEventArgs e)
        {
            using (var contact_form = new XeroPlugin.Forms.Contact_Form())
            {
                if (contact_form.ShowDialog(e.Context, form_position, e.Owner, e.Client, out global::Xero.Api.Core.Model.Contact new_contact) == System.Windows.Forms.DialogResult.OK)
                {
                    e.NewItem = new_contact;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces display values with one formatted string per selected item. Hidden values are
        /// replaced only when an output format exists; otherwise they are left as they came in,
        /// which matches FieldReturnsHiddenData.
        /// </summary>
        static void ReplaceValuesWithSelectedItems(IContext context, IEnumerable<object> selected_items, LookupSettings lookup_parameters, List<string> display_values, List<string> hidden_values)
        {
            display_values.Clear();
            // Both lists come from the same sequence in the same order, so display_values[i] and
            // hidden_values[i] describe the same item.
            display_values.AddRange(selected_items.Select(item => ReplaceValueFormatPlaceholders(context, lookup_parameters.DisplayValueFormat, item)));

            if (!string.IsNullOrEmpty(lookup_parameters.HiddenValueFormat))
            {
                hidden_values.Clear();
                hidden_values.AddRange(selected_items.Select(item => ReplaceValueFormatPlaceholders(context, lookup_parameters.HiddenValueFormat, item)));
            }
        }

        /// <summary>
        /// Replaces each {Name} token with the string XeroUtility gives for that property path on
        /// the object; text outside braces is kept, and a null format yields "".
        /// </summary>
        static string ReplaceValueFormatPlaceholders(IContext context, string value_format, object query_object)
        {
            // The pattern needs at least one non-brace character, so "{}" stays literal, while
            // "{Contact.Name}" passes the whole path "Contact.Name" as one lookup;
            // "AccountNo:{Code}" keeps "AccountNo:" and replaces only {Code}.
            return Regex.Replace(value_format ?? "", @"\{([^\}]+)\}", match =>
            {
                return XeroUtility.GetObjectPropertyValueString(context, query_object, match.Groups[1].Value);
            }, RegexOptions.IgnoreCase);
        }       
    }
}
