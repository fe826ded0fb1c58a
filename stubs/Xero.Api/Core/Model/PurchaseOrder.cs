// Stand-in for the Xero .NET SDK and the Xero API: a purchase order.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    /// <summary>
    /// Xero purchase orders carry a Status; this stub class has none.
    /// </summary>
    [DataContract]
    public class PurchaseOrder
    {
        [DataMember(Name = "PurchaseOrderID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "PurchaseOrderNumber")]
        public string Number { get; set; }

        [DataMember(Name = "Contact")]
        public Contact Contact { get; set; }

        [DataMember(Name = "Reference")]
        public string Reference { get; set; }

        [DataMember(Name = "Date")]
        public DateTime? Date { get; set; }

        [DataMember(Name = "LineItems")]
        public List<LineItem> LineItems { get; set; }

        [DataMember(Name = "SubTotal")]
        public decimal? SubTotal { get; set; }

        [DataMember(Name = "TotalTax")]
        public decimal? TotalTax { get; set; }

        [DataMember(Name = "Total")]
        public decimal? Total { get; set; }
    }
}
