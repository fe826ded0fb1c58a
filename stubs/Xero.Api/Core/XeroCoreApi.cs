// Stand-in for the Xero .NET SDK and the Xero API: the Xero Core API client and its endpoints.
using Xero.Api.Core.Endpoints;
using Xero.Api.Core.Request;
using Xero.Api.Infrastructure.Interfaces;
using Xero.Api.Serialization;

namespace Xero.Api.Core
{
    public class XeroCoreApi
    {
        public XeroCoreApi(string base_uri, IAuthenticator authenticator, IConsumer consumer, IUser user, DefaultMapper json_mapper, DefaultMapper xml_mapper)
        {
            // In this stub all endpoints share one client that answers from a local file, while
            // the Xero SDK sends HTTP requests; xml_mapper is not used here.
            var client = new OrganisationClient(base_uri, authenticator, consumer, user, json_mapper);
            Contacts = new ContactsEndpoint(client);
            Accounts = new AccountsEndpoint(client);
            Items = new ItemsEndpoint(client);
            Currencies = new CurrenciesEndpoint(client);
            TaxRates = new TaxRatesEndpoint(client);
            TrackingCategories = new TrackingCategoriesEndpoint(client);
            Invoices = new InvoicesEndpoint(client);
            PurchaseOrders = new PurchaseOrdersEndpoint(client);
            BankTransactions = new BankTransactionsEndpoint(client);
            CreditNotes = new CreditNotesEndpoint(client);
            Payments = new PaymentsEndpoint(client);
            Attachments = new AttachmentsEndpoint(client);
        }

        public string UserAgent { get; set; }

        public IContactsEndpoint Contacts { get; }

        public AccountsEndpoint Accounts { get; }

        public ItemsEndpoint Items { get; }

        public CurrenciesEndpoint Currencies { get; }

        public TaxRatesEndpoint TaxRates { get; }

        public TrackingCategoriesEndpoint TrackingCategories { get; }

        public IInvoicesEndpoint Invoices { get; }

        public IPurchaseOrdersEndpoint PurchaseOrders { get; }

        public BankTransactionsEndpoint BankTransactions { get; }

        public CreditNotesEndpoint CreditNotes { get; }

        public PaymentsEndpoint Payments { get; }

        public AttachmentsEndpoint Attachments { get; }
    }
}
