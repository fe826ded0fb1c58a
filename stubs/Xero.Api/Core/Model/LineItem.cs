// Stand-in for the Xero .NET SDK and the Xero API: a line of an invoice, purchase order, credit note or bank transaction.
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class LineItem
    {
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Quantity")]
        public decimal? Quantity { get; set; }

        [DataMember(Name = "UnitAmount")]
        public decimal? UnitAmount { get; set; }

        [DataMember(Name = "ItemCode")]
        public string ItemCode { get; set; }

        [DataMember(Name = "AccountCode")]
        public string AccountCode { get; set; }

        [DataMember(Name = "TaxType")]
        public string TaxType { get; set; }

        [DataMember(Name = "TaxAmount")]
        public decimal? TaxAmount { get; set; }

        [DataMember(Name = "LineAmount")]
        public decimal? LineAmount { get; set; }

        [DataMember(Name = "Tracking")]
        public ItemTracking Tracking { get; set; }
    }
}
