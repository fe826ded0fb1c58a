using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using Xero.Api.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PriraTor.Connectors.Xero.Client.Forms;
using PriraTor.Connectors.Xero.Library;

namespace PriraTor.Connectors.Xero.Client.Actions
{
    /// <summary>
    /// The list below offers the lookup type texts, and the chosen text is what the Lookup Type
    /// setting holds.
    /// </summary>
    [ActionDescriptor("", "")]
    class DefaultValidationProvider : IValidation
    {
        private const string LOOKUP_TYPE = "LookupType";
        private const string LOOKUP_QUERY = "LookupQuery";
        private const string VALIDATION_MODE = "ValidationMode";
        private const string USE_CACHING = "UseCaching";


        private const string ACCOUNT = "Account";
        private const string CONTACT = "Contact";
        private const string CURRENCY = "Currency";
        private const string INVENTORY_ITEM = "Inventory Item";
        private const string INVOICE = "Invoice";
        private const string PURCHASE_ORDER = "Purchase Order";
        private const string TAX_RATE = "Tax Rate";
        private const string TRACKING_CATEGORY = "Tracking Category";
        private const string TRACKING_CATEGORY_OPTION = "Tracking Category Option";

        /// <summary>
        /// This order is the order shown in the Lookup Type list. Each text is also the value that
        /// the switch in LookupItems matches. Changing a text means saved settings no longer match,
        /// and they then fail with an ArgumentException.
        /// </summary>
        private readonly string[] LOOKUP_TYPES = {ACCOUNT, CONTACT, CURRENCY, INVENTORY_ITEM, INVOICE, PURCHASE_ORDER, TAX_RATE, TRACKING_CATEGORY, TRACKING_CATEGORY_OPTION};

        /// <summary>
        /// The Description texts, not the member names, are what the Validation Mode list offers
        /// and what the setting holds.
        /// </summary>
        private enum ValidationModes
        {
            [Description("Success When Exists")] SuccessWhenExists,
            [Description("Fail When Exists")] FailWhenExists
        }

        private readonly Connector _connector;

        internal DefaultValidationProvider(Connector connector)
        {
            _connector = connector;
        }

        /// <summary>
        /// Provides the ability to validate the settings for this action. This method is called when the settings are changed.
        /// </summary>
        /// <param name="context">The context to use for writing log information.</param>
        /// <param name="setting_definitions">The collection of setting definition items collection to define the settings.</param>
        /// <returns><c>True</c> if the settings are valid, otherwise <c>false</c>.</returns>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            var names = Enum.GetValues(typeof(ValidationModes)).Cast<ValidationModes>().Select(i => i.GetDescription()).ToArray();
            setting_definitions.AddListSetting(LOOKUP_TYPE, "Lookup Type", "Select the type of lookup to perform", ConnectorEditModes.Input, ACCOUNT, LOOKUP_TYPES);
            setting_definitions.AddTextSetting(LOOKUP_QUERY, "Lookup Query", "Specify a LINQ Where clause to be used to find one or more objects of the specified lookup type. The following query can be used to lookup a supplier by ABN where Field1 contains the ABN number: \"TaxNumber != NULL and TaxNumber.Replace(\" \",\"\") = \"<<F1>>\"\".");
            // Defaults to the Success When Exists text, so a new validation passes only when the
            // lookup finds something.
            setting_definitions.AddListSetting(VALIDATION_MODE, "Validation Mode", "The validation mode to apply based on the lookup results", ConnectorEditModes.Input, ValidationModes.SuccessWhenExists.GetDescription(), names);
            setting_definitions.AddCheckBoxSetting(USE_CACHING, "Use Caching", "Check this to cache data from the server to limit the number of API transactions");

            return true;
        }

        /// <summary>
        /// Provides the ability to validate custom entries. This method is called after the user has populated the fields on the capture form and clicked next.
        /// </summary>
        /// <param name="context">The context to use for writing log information.</param>
        /// <param name="connection_settings">The settings defined by the user in the Connection Settings dialog.</param>
        /// <param name="validation_settings">The settings defined by the user in the Validation Settings dialog.</param>
        /// <param name="values_to_validate">The values that have been entered by the user to validate.</param>
        /// <param name="validation_errors">Any errors encountered while validating the custom entries.</param>
        /// <param name="is_valid">Whether the values to validate were valid</param>
        /// <returns><c>True</c> if the custom entries are valid, otherwise <c>false</c>.</returns>
        public ActionResult ValidateValues(IContext context, ISettings connection_settings, ISettings validation_settings, IEnumerable<string> values_to_validate, IList<string> validation_errors, out bool is_valid)
        {
            // This stays false on every failure path, including exceptions, so a pass is reported
            // only after a lookup has run.
            is_valid = false;

            try
            {
                // If this fails, CreateApiClient has already logged the error and shown it to the
                // user, so nothing more is added here.
                if (!_connector.CreateApiClient(context, connection_settings, Connector.ActionTypes.KfiBrowse, out var client))
                    return ActionResult.Failure;
                
                var lookupType = validation_settings[LOOKUP_TYPE].Value;
                // Placeholders are replaced before the blank check. A query made only of
                // placeholders that resolve to nothing is therefore rejected as blank.
                var lookupQuery = context.ReplacePlaceholders(validation_settings[LOOKUP_QUERY].Value);
                var useCache = validation_settings[USE_CACHING].Checked;
                var validationMode = validation_settings[VALIDATION_MODE].Value.GetValue<ValidationModes>();

                if (string.IsNullOrEmpty(lookupQuery))
                {
                    context.LogDebugMessage(LogLevel.Warning, "Validation lookup must not be blank");
                    validation_errors.Add("Validation lookup must not be blank");
                    return ActionResult.Failure;
                }

                context.LogDebugMessage(LogLevel.Trace, "Executing validation lookup");
                var results = LookupItems(context, client, lookupType, lookupQuery, useCache);
                
                // Only non-null items count. An empty result passes under FailWhenExists and fails
                // under SuccessWhenExists.
                if (validationMode == ValidationModes.FailWhenExists)
                    is_valid = !results.NonNull().Any();
                else
                    is_valid = results.NonNull().Any();

                // Success means the lookup ran. The outcome itself is in is_valid, which may be
                // false.
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception, including an unknown lookup type, ends in Failure with is_valid
                // left false and the message shown to the user.
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage("ValidateValues Ex: " + ex.Message);
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Runs the query against the endpoint named by lookup_type and returns the results as
        /// given, logging their non-null count.
        /// </summary>
        private static IEnumerable<object> LookupItems(IContext context, XeroClient client, string lookup_type, string lookup_query, bool use_cache)
        {
            context.LogDebugMessage(LogLevel.Trace, "Executing query: " + lookup_query);
            IEnumerable<object> results;

            switch (lookup_type)
            {
                case ACCOUNT:
                    results = client.GetAccounts(lookup_query, 1, use_cache);
                    break;
                case CONTACT:
                    results = client.GetContacts(lookup_query, 1, use_cache);
                    break;
                case CURRENCY:
                    results = client.GetCurrencies(lookup_query, 1, use_cache);
                    break;
                case INVENTORY_ITEM:
                    results = client.GetItems(lookup_query, 1, use_cache);
                    break;
                case INVOICE:
                    results = client.GetInvoices(lookup_query, 1, use_cache);
                    break;
                case PURCHASE_ORDER:
                    results = client.GetPurchaseOrders(lookup_query, 1, use_cache);
                    break;
                case TAX_RATE:
                    results = client.GetTaxRates(lookup_query, 1, use_cache);
                    break;
                case TRACKING_CATEGORY:
                    results = client.GetTrackingCategories(lookup_query, 1, use_cache);
                    break;
                case TRACKING_CATEGORY_OPTION:
                    results = client.GetTrackingCategoryOptions(lookup_query, 1, use_cache);
                    break;
                default:
                    // Reached when a stored Lookup Type text is not one of LOOKUP_TYPES.
                    throw new ArgumentException($"Invalid lookup type '{lookup_type}'");
            }

            context.LogDebugMessage(LogLevel.Trace, $"Search returned {results.NonNull().Count()} result(s)");

            return results;
        }
    }
}
