/*
 * Wraps a Xero session's API endpoints. It reads lists of contacts, accounts, items, currencies,
 * tax rates, tracking categories, invoices and purchase orders, and it creates invoices, bank
 * transactions, credit notes, payments, contacts and attachments. Every public list method goes
 * through QueryItemsWithCaching. That method either calls the matching private query with the
 * filter and limit, or keeps the full unfiltered list in a named session cache and filters and
 * trims it in memory. The upload methods report failure through a bool and an out message instead
 * of throwing. The constructor also widens the process-wide TLS protocol set.
 */
using PriraTor.Connectors.Sdk.Cache;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using Xero.Api.Common;
using Xero.Api.Core;
using Xero.Api.Core.Endpoints;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Types;
using Xero.Api.Core.Request;
using Xero.Api.Infrastructure.Exceptions;
using Xero.Api.Serialization;

namespace PriraTor.Connectors.Xero.Library
{
    /// <summary>
    /// Holds no per-query state of its own; every query and upload goes through the endpoint
    /// objects and cache manager of the shared session, so two clients built on one session share
    /// both.
    /// </summary>
    internal class XeroClient
    {
        /// <summary>
        /// Used only for debug logging and exception logging; every method logs through it.
        /// </summary>
        private readonly IContextBase _context;
        /// <summary>
        /// Supplies both the Xero API endpoints and the cache manager used by
        /// QueryItemsWithCaching.
        /// </summary>
        private readonly XeroSession _session;
        /// <summary>
        /// Shape shared by the private query methods so QueryItemsWithCaching can call any of them;
        /// an empty clause means no filter and a max_results of zero or less means no limit.
        /// </summary>
        private delegate List<T> QueryItemsDelegate<T>(string linq_where_clause, int max_results);
        /// <summary>
        /// Read only when a cache is first created, through TimeSpan.FromMinutes, so 30 gives each
        /// new cache a 30-minute lifetime.
        /// </summary>
        private static readonly int CACHE_LIFETIME = 30; // Minutes

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="context">PriraTor context object</param>
        /// <param name="session">XeroSession object</param>
        public XeroClient(IContextBase context, XeroSession session)
        {
            // Both arguments are checked before ConfigureTls runs, because ConfigureTls logs
            // through _context.
            _context = context ?? throw new ArgumentNullException("context");
            _session = session ?? throw new ArgumentNullException("session");
            // Runs on every construction, but it only adds protocol flags, so repeated calls leave
            // the setting unchanged after the first.
            ConfigureTls();
        }

        /// <summary>
        /// Ensure TLS is enabled on this system
        /// </summary>
        private void ConfigureTls()
        {
            // Masks out the TLS 1.1 bit to test whether it is already enabled; for example, if
            // only Tls12 is set, the mask yields zero, which is not equal to Tls11, so the flag is
            // added.
            if ((System.Net.ServicePointManager.SecurityProtocol & System.Net.SecurityProtocolType.Tls11) != System.Net.SecurityProtocolType.Tls11)
            {
                _context.LogDebugMessage(LogLevel.Debug, "Adding TLS 1.1 to allowed security protocols");
                // The OR adds the flag and keeps every protocol already allowed;
                // ServicePointManager is static, so this affects all connections in the process.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11;
            }
            // Same bit test as above, this time for TLS 1.2, so a system that already allows 1.1
            // still gets 1.2 added.
            if ((System.Net.ServicePointManager.SecurityProtocol & System.Net.SecurityProtocolType.Tls12) != System.Net.SecurityProtocolType.Tls12)
            {
                _context.LogDebugMessage(LogLevel.Debug, "Adding TLS 1.2 to allowed security protocols");
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// Get a list of all contacts from Xero
        /// </summary>
        /// <returns>List of Contact objects</returns>
        private List<Contact> GetContacts(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading Contacts");
            // The Contacts endpoint object lives on the shared session, so the query string is
            // cleared first; otherwise a where clause from an earlier call could still be applied.
            _session.Api.Contacts.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                // Here the clause is handed to the endpoint as text, so it is applied through the
                // API; the cached path instead evaluates the same text in memory.
                _session.Api.Contacts.Where(linq_where_clause);
            }

            _context.LogDebugMessage(LogLevel.Debug, "Initialising EndpointPageReader for Contacts");
            // Contacts and invoices are read through EndpointPageReader, which receives
            // max_results directly, instead of the Find-then-Take pattern used for accounts and
            // items.
            EndpointPageReader<IContactsEndpoint, Contact> pageReader = new EndpointPageReader<IContactsEndpoint, Contact>(_context, _session.Api.Contacts);

            return pageReader.ReadAll(max_results);
        }

        /// <summary>
        /// Get a list of all contacts from xero
        /// </summary>
        /// <returns>List of Contact objects</returns>
        public List<Contact> GetContacts(string linq_where_clause = "", int max_results = 0, bool use_cache = false)
        {
            // With the default arguments this returns every contact, uncached; "Contacts" is the
            // key under which the session cache is stored and found again.
            return QueryItemsWithCaching("Contacts", GetContacts, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of all account codes from Xero
        /// </summary>
        private List<Account> GetAccounts(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading Accounts");
            // Cleared for the same reason as for contacts: the endpoint is shared and would
            // otherwise keep an earlier filter.
            _session.Api.Accounts.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.Accounts.Where(linq_where_clause);
            }

            var accounts = _session.Api.Accounts.Find();
            // Trimming is done with LINQ Take on what Find returns; for example, 5 keeps the first
            // five accounts and 0 keeps all of them.
            if (max_results > 0)
            {
                accounts = accounts.Take(max_results);
            }

            return accounts.ToList();
        }

        /// <summary>
        /// Get a list of all accounts from xero
        /// </summary>
        /// <returns>List of Account objects</returns>
        public List<Account> GetAccounts(string linq_where_clause = "", int max_results = 0, bool use_cache = false)
        {
            // The cache name must stay unique per entity type, since a cache is created once per
            // name with the first query delegate passed for it.
            return QueryItemsWithCaching("Accounts", GetAccounts, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of all items from Xero
        /// </summary>
        private List<Item> GetItems(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading Items");
            // The query string is reset before the optional filter so that each call starts from
            // an unfiltered endpoint.
            _session.Api.Items.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.Items.Where(linq_where_clause);
            }

            var items = _session.Api.Items.Find();
            if (max_results > 0)
            {
                // A negative max_results is treated like zero here and returns every item.
                items = items.Take(max_results);
            }

            return items.ToList();
        }

        /// <summary>
        /// Get a list of all items from xero
        /// </summary>
        /// <returns>List of Item objects</returns>
        public List<Item> GetItems(string linq_where_clause = "", int max_results = 0, bool use_cache = false)
        {
            // When use_cache is true, the first call fills the "Items" cache with every item, and
            // later calls reuse it until the cache lifetime has passed.
            return QueryItemsWithCaching("Items", GetItems, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of all currencies from Xero
        /// </summary>
        private List<Currency> GetCurrencies(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading Currencies");
            // Same clear-then-filter order as the other endpoint queries; reversing it would erase
            // the new clause.
            _session.Api.Currencies.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.Currencies.Where(linq_where_clause);
            }

            var currencies = _session.Api.Currencies.Find();
            if (max_results > 0)
            {
                // Take leaves the order of the results unchanged, so the limit keeps the earliest
                // currencies that Find returned.
                currencies = currencies.Take(max_results);
            }

            return currencies.ToList();
        }

        /// <summary>
        /// Get a list of all currencies from xero
        /// </summary>
        /// <returns>List of Currency objects</returns>
        public List<Currency> GetCurrencies(string linq_where_clause = "", int max_results = 0, bool use_cache = false)
        {
            // Delegates to QueryItemsWithCaching, passing the private overload as the
            // QueryItemsDelegate.
            return QueryItemsWithCaching("Currencies", GetCurrencies, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of all tax rates from Xero
        /// </summary>
        private List<TaxRate> GetTaxRates(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading TaxRates");
            // Clears any earlier clause on the shared TaxRates endpoint before this call's filter
            // is set.
            _session.Api.TaxRates.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.TaxRates.Where(linq_where_clause);
            }

            var taxRates = _session.Api.TaxRates.Find();
            if (max_results > 0)
            {
                // With max_results 3 and ten rates returned, the caller receives the first three.
                taxRates = taxRates.Take(max_results);
            }

            return taxRates.ToList();
        }

        /// <summary>
        /// Get a list of all tax rates from xero
        /// </summary>
        /// <returns>List of TaxRate objects</returns>
        public List<TaxRate> GetTaxRates(string linq_where_clause = "", int max_results = 0, bool use_cache = false)
        {
            // Defaults mean GetTaxRates() with no arguments fetches every tax rate directly from
            // Xero.
            return QueryItemsWithCaching("TaxRates", GetTaxRates, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of all tracking categories from Xero
        /// </summary>
        private List<TrackingCategory> GetTrackingCategories(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading TrackingCategories");
            // Resets the shared endpoint before filtering, as in the other list queries.
            _session.Api.TrackingCategories.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.TrackingCategories.Where(linq_where_clause);
            }

            var trackingCategories = _session.Api.TrackingCategories.Find();
            if (max_results > 0)
            {
                trackingCategories = trackingCategories.Take(max_results);
            }

            return trackingCategories.ToList();
        }

        /// <summary>
        /// Get a list of all tracking categories from xero
        /// </summary>
        /// <returns>List of TrackingCategory objects</returns>
        public List<TrackingCategory> GetTrackingCategories(string linq_where_clause, int max_results, bool use_cache)
        {
            // Unlike the earlier wrappers, this overload has no default arguments, so callers must
            // pass all three values.
            return QueryItemsWithCaching("TrackingCategories", GetTrackingCategories, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of options for the tracking categories matching the where clause
        /// </summary>
        /// <param name="linq_where_clause">Filter applied to the tracking categories</param>
        /// <returns>List of options</returns>
        public List<Option> GetTrackingCategoryOptions(string linq_where_clause, int max_results, bool use_cache)
        {
            // Zero is passed on purpose so that every matching category is loaded and max_results
            // limits the flattened options, not the categories; the clause filters categories, not
            // options.
            var trackingCategories = GetTrackingCategories(linq_where_clause, 0, use_cache);

            // A null or empty category list gives an empty option list rather than null.
            if (trackingCategories != null && trackingCategories.Any())
            {
                // Flattens the options of all matching categories in category order; for example,
                // two categories with three options each give six options, and max_results 4
                // returns the first four.
                var options = trackingCategories.SelectMany(category => category.Options);
                if (max_results > 0)
                {
                    options = options.Take(max_results);
                }

                return options.ToList();
            }

            return new List<Option>();
        }

        /// <summary>
        /// Get a list of all invoices from Xero
        /// </summary>
        private List<Invoice> GetInvoices(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading Invoices");
            // The Invoices endpoint is shared with UploadInvoice through the session, so its query
            // string is cleared before the filter is applied.
            _session.Api.Invoices.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.Invoices.Where(linq_where_clause);
            }

            _context.LogDebugMessage(LogLevel.Debug, "Initialising EndpointPageReader for Invoices");
            // The page reader gets the endpoint only after the where clause has been set on it.
            EndpointPageReader<IInvoicesEndpoint, Invoice> pageReader = new EndpointPageReader<IInvoicesEndpoint, Invoice>(_context, _session.Api.Invoices);

            return pageReader.ReadAll(max_results);
        }

        /// <summary>
        /// Get a list of all invoices from xero
        /// </summary>
        /// <returns>List of Invoice objects</returns>
        public List<Invoice> GetInvoices(string linq_where_clause, int max_results, bool use_cache)
        {
            // Caching invoices keeps the full invoice list in memory for up to CACHE_LIFETIME
            // minutes, so later uncached and cached calls can return different data.
            return QueryItemsWithCaching("Invoices", GetInvoices, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Get a list of all purchase orders from Xero
        /// </summary>
        private List<PurchaseOrder> GetPurchaseOrders(string linq_where_clause, int max_results)
        {
            _context.LogDebugMessage(LogLevel.Debug, "Loading Purchase Orders");
            // Clears earlier filters from the shared PurchaseOrders endpoint.
            _session.Api.PurchaseOrders.ClearQueryString();
            if (!string.IsNullOrEmpty(linq_where_clause))
            {
                _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                _session.Api.PurchaseOrders.Where(linq_where_clause);
            }

            _context.LogDebugMessage(LogLevel.Debug, "Initialising EndpointPageReader for PurchaseOrders");
            // Purchase orders use the same page reader approach as contacts and invoices, with
            // max_results passed through.
            EndpointPageReader<IPurchaseOrdersEndpoint, PurchaseOrder> pageReader = new EndpointPageReader<IPurchaseOrdersEndpoint, PurchaseOrder>(_context, _session.Api.PurchaseOrders);

            return pageReader.ReadAll(max_results);
        }

        /// <summary>
        /// Get a list of all purchase orders from xero
        /// </summary>
        /// <returns>List of PurchaseOrder objects</returns>
        public List<PurchaseOrder> GetPurchaseOrders(string linq_where_clause, int max_results, bool use_cache)
        {
            // Stored under the "PurchaseOrders" cache name when use_cache is true.
            return QueryItemsWithCaching("PurchaseOrders", GetPurchaseOrders, linq_where_clause, max_results, use_cache);
        }

        /// <summary>
        /// Upload a file as an attachment to the specified xero endpoint object
        /// </summary>
        /// <param name="endpoint_type">The AttachmentEndpointType</param>
        /// <param name="object_id">GUID of the endpoint object to which the attachment will be added</param>
        /// <param name="file_path">File path of the attachment file</param>
        public bool UploadAttachmentFile(AttachmentEndpointType endpoint_type, Guid object_id, string file_path, out string error_message)
        {
            try
            {
                _context.LogDebugMessage(LogLevel.Debug, string.Format("Uploading attachment: Endpoint={0} Id={1} File={2}", endpoint_type, object_id, file_path));
                // The attachment is built from the file at file_path; a missing or unreadable file
                // raises an exception that the catch below turns into a false result.
                Attachment attachment = new Attachment(new System.IO.FileInfo(file_path));
                attachment = _session.Api.Attachments.AddOrReplace(attachment, endpoint_type, object_id, true);
                error_message = "";
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, whether from the file or from the API, is logged and returned as
                // text rather than thrown.
                _context.LogException(LogLevel.Error, ex, false);
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uploads the invoice to Xero
        /// </summary>
        public bool UploadInvoice(ref Invoice invoice, out string error_message)
        {
            bool ret = true;
            // error_message is set before the try so the out parameter is assigned even on
            // success.
            error_message = "";
            try
            {
                _context.LogDebugMessage(LogLevel.Debug, "Uploading invoice entry");
                // Because the parameter is passed by ref, the invoice returned by Create replaces
                // the caller's object; on failure the caller's object is left unchanged.
                invoice = _session.Api.Invoices.Create(invoice);
                ret = true;
            }
            catch (ValidationException vex)
            {
                _context.LogException(LogLevel.Error, vex, false);
                // Each validation error message goes on its own line; errors "A" and "B" become
                // "A\nB".
                error_message = string.Join("\n", from i in vex.ValidationErrors select i.Message);
                ret = false;
            }
            catch (BadRequestException brex)
            {
                _context.LogException(LogLevel.Error, brex, false);
                // A bad request keeps only the exception message, with no per-field detail.
                error_message = brex.Message;
                ret = false;
            }
            catch (Exception ex)
            {
                _context.LogException(LogLevel.Error, ex, false);
                error_message = ex.Message;
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Uploads the transaction item to Xero
        /// </summary>
        public bool UploadTransaction(ref BankTransaction bank_transaction, out string error_message)
        {
            bool ret = true;
            error_message = "";
            try
            {
                _context.LogDebugMessage(LogLevel.Debug, "Uploading transaction entry");
                // By ref, the transaction returned by Create replaces the caller's object, and
                // UploadTransactionWithAttachment reads its Id from that object.
                bank_transaction = _session.Api.BankTransactions.Create(bank_transaction);
                ret = true;
            }
            catch (ValidationException vex)
            {
                _context.LogException(LogLevel.Error, vex, false);
                // Validation errors are joined with newlines, one message per line.
                error_message = string.Join("\n", from i in vex.ValidationErrors select i.Message);
                ret = false;
            }
            catch (BadRequestException brex)
            {
                _context.LogException(LogLevel.Error, brex, false);
                error_message = brex.Message;
                ret = false;
            }
            catch (Exception ex)
            {
                _context.LogException(LogLevel.Error, ex, false);
                error_message = ex.Message;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Upload a bank transaction object, and then the attachment file
        /// </summary>
        /// <param name="bank_transaction">BankTransaction object</param>
        /// <param name="attachment_file_path">File path of attachment file</param>
        public bool UploadTransactionWithAttachment(ref BankTransaction bank_transaction, string attachment_file_path, out string error_message)
        {
            error_message = "";
            try
            {
                // The transaction must be created first, because the attachment is linked to the
                // Id on the transaction Create returns; if creation fails, that message is kept
                // and no attachment is sent.
                bool ret = UploadTransaction(ref bank_transaction, out error_message);
                if (ret)
                {
                    _context.LogDebugMessage(LogLevel.Debug, "Uploading attachment: {0}", attachment_file_path);
                    Attachment attachment = new Attachment(new System.IO.FileInfo(attachment_file_path));
                    // If this step throws, the method returns false even though the transaction
                    // already exists in Xero and bank_transaction already holds the created
                    // object.
                    attachment = _session.Api.Attachments.AddOrReplace(attachment, AttachmentEndpointType.BankTransactions, bank_transaction.Id, true);
                }
                return ret;
            }
            catch (ValidationException vex)
            {
                // UploadTransaction catches its own exceptions, so these handlers only see
                // failures from reading the file or uploading the attachment.
                _context.LogException(LogLevel.Error, vex, false);
                error_message = string.Join("\n", from i in vex.ValidationErrors select i.Message);
                return false;
            }
            catch (BadRequestException brex)
            {
                _context.LogException(LogLevel.Error, brex, false);
                error_message = brex.Message;
                return false;
            }
            catch (Exception ex)
            {
                _context.LogException(LogLevel.Error, ex, false);
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Uploads the given credit note to Xero
        /// </summary>
        public bool UploadCreditNote(ref CreditNote credit_note, out string error_message)
        {
            bool ret = true;
            error_message = "";
            try
            {
                _context.LogDebugMessage(LogLevel.Debug, "Uploading credit note entry");
                // By ref, the credit note returned by Create replaces the caller's object.
                credit_note = _session.Api.CreditNotes.Create(credit_note);
                ret = true;
            }
            catch (ValidationException vex)
            {
                _context.LogException(LogLevel.Error, vex, false);
                error_message = string.Join("\n", from i in vex.ValidationErrors select i.Message);
                ret = false;
            }
            catch (BadRequestException brex)
            {
                _context.LogException(LogLevel.Error, brex, false);
                error_message = brex.Message;
                ret = false;
            }
            catch (Exception ex)
            {
                _context.LogException(LogLevel.Error, ex, false);
                error_message = ex.Message;
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Uploads the given payment to Xero
        /// </summary>
        public bool UploadPayment(ref Payment payment, out string error_message)
        {
            bool ret = true;
            error_message = "";
            try
            {
                _context.LogDebugMessage(LogLevel.Debug, "Uploading payment entry");
                // By ref, the payment returned by Create replaces the caller's object.
                payment = _session.Api.Payments.Create(payment);
                ret = true;
            }
            catch (ValidationException vex)
            {
                _context.LogException(LogLevel.Error, vex, false);
                error_message = string.Join("\n", from i in vex.ValidationErrors select i.Message);
                ret = false;
            }
            catch (Exception ex)
            {
                // There is no separate bad-request handler here; such exceptions land in this
                // general handler and give the same message text.
                _context.LogException(LogLevel.Error, ex, false);
                error_message = ex.Message;
                ret = false;
            }
            return ret;
        }

        #region Misc routines
        
        /// <summary>
        /// Query the specified list method, using the specified cache if requested
        /// </summary>
        private List<T> QueryItemsWithCaching<T>(string cache_name, QueryItemsDelegate<T> query_method, string linq_where_clause, int max_results, bool use_cache)
        {
            // Without caching, the clause and limit go straight to the query method; with caching,
            // both are applied in memory after the full list is read.
            if (use_cache)
            {
                // If the cache does not exist, try to add it now
                if (!_session.CacheManager.Contains(cache_name))
                {
                    // A cache is created only when none exists yet under this name; later calls
                    // reuse it even if they pass a different query_method.
                    MemoryCache<T> cache = new MemoryCache<T>();
                    cache.CacheLifetime = TimeSpan.FromMinutes(CACHE_LIFETIME);
                    // The refresh ignores the caller's clause and limit and always loads every
                    // record, so one cache can serve any filter.
                    cache.RefreshMethod = () => query_method("", 0);
                    _context.LogDebugMessage(LogLevel.Trace, "Adding cache: {0}", cache_name);
                    _session.CacheManager.Add(cache_name, cache);
                }

                _context.LogDebugMessage(LogLevel.Debug, "Getting cache items: {0}", cache_name);
                // Items come from the session's cache manager, which owns the cache and its
                // refresh.
                var list = _session.CacheManager.GetItems<T>(cache_name);

                if (!string.IsNullOrEmpty(linq_where_clause))
                {
                    _context.LogDebugMessage(LogLevel.Debug, "Where clause = {0}", linq_where_clause);
                    // The clause is parsed by System.Linq.Dynamic and evaluated against the cached
                    // objects, with XeroUtility.FindMembers passed as the first argument to Where.
                    list = list.AsQueryable().Where(XeroUtility.FindMembers, linq_where_clause).ToList();
                }

                if (max_results > 0)
                {
                    // Trimming comes after filtering, so with a clause matching 20 records and
                    // max_results 5, the first five matches are returned.
                    list = list.Take(max_results).ToList();
                }

                return list;
            }
            else
            {
                // Uncached path: the query method applies the filter at the endpoint and handles
                // the limit itself.
                return query_method(linq_where_clause, max_results);
            }
        }

        /// <summary>
        /// Creates a new contact
        /// </summary>
        public Contact CreateContact(Contact item)
        {
            try
            {
                // Unlike the upload methods, this returns the created contact directly and reports
                // failure by throwing.
                var new_item = _session.Api.Contacts.Create(item);
                return new_item;
            }
            catch(Exception ex)
            {
                _context.LogException(LogLevel.Error, ex, false);
                // The failure is logged and then thrown again, so callers must catch it
                // themselves.
                throw ex;
            }
        }

        #endregion
    }
}
