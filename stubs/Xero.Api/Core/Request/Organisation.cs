// Stand-in for the Xero .NET SDK and the Xero API: the organisation's records, as held in its JSON file.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xero.Api.Core.Model;

namespace Xero.Api.Core.Request
{
    /// <summary>
    /// The SDK's Organisation, in Xero.Api.Core.Model, holds the organisation's details such as its
    /// name and base currency; this stub instead holds the organisation's records, as lists.
    /// </summary>
    [DataContract]
    public class Organisation
    {
        // The consumer key of the organisation's private application: requests signed with another key are refused.
        [DataMember(Name = "ConsumerKey")]
        public string ConsumerKey { get; set; }

        [DataMember(Name = "Contacts")]
        public List<Contact> Contacts { get; set; } = new List<Contact>();

        [DataMember(Name = "Accounts")]
        public List<Account> Accounts { get; set; } = new List<Account>();

        [DataMember(Name = "Items")]
        public List<Item> Items { get; set; } = new List<Item>();

        [DataMember(Name = "Currencies")]
        public List<Currency> Currencies { get; set; } = new List<Currency>();

        [DataMember(Name = "TaxRates")]
        public List<TaxRate> TaxRates { get; set; } = new List<TaxRate>();

        [DataMember(Name = "TrackingCategories")]
        public List<TrackingCategory> TrackingCategories { get; set; } = new List<TrackingCategory>();

        [DataMember(Name = "Invoices")]
        public List<Invoice> Invoices { get; set; } = new List<Invoice>();

        [DataMember(Name = "PurchaseOrders")]
        public List<PurchaseOrder> PurchaseOrders { get; set; } = new List<PurchaseOrder>();

        [DataMember(Name = "BankTransactions")]
        public List<BankTransaction> BankTransactions { get; set; } = new List<BankTransaction>();

        [DataMember(Name = "CreditNotes")]
        public List<CreditNote> CreditNotes { get; set; } = new List<CreditNote>();

        [DataMember(Name = "Payments")]
        public List<Payment> Payments { get; set; } = new List<Payment>();

        [DataMember(Name = "Attachments")]
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }
}
