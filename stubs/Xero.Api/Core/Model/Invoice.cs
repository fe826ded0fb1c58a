// Stand-in for the Xero .NET SDK and the Xero API: an invoice (ACCREC) or bill (ACCPAY).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;

namespace Xero.Api.Core.Model
{
    /// <summary>
    /// Unlike Xero's invoice, this one has no AmountDue, AmountPaid, AmountCredited, Payments or
    /// UpdatedDateUTC fields.
    /// </summary>
    [DataContract]
    public class Invoice
    {
        [DataMember(Name = "InvoiceID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "InvoiceNumber")]
        public string Number { get; set; }

        [DataMember(Name = "Type")]
        public InvoiceType Type { get; set; }

        [DataMember(Name = "Status")]
        public InvoiceStatus Status { get; set; }

        [DataMember(Name = "Contact")]
        public Contact Contact { get; set; }

        [DataMember(Name = "Reference")]
        public string Reference { get; set; }

        [DataMember(Name = "Date")]
        public DateTime? Date { get; set; }

        [DataMember(Name = "DueDate")]
        public DateTime? DueDate { get; set; }

        [DataMember(Name = "CurrencyCode")]
        public string CurrencyCode { get; set; }

        [DataMember(Name = "CurrencyRate")]
        public decimal? CurrencyRate { get; set; }

        [DataMember(Name = "LineAmountTypes")]
        public LineAmountType LineAmountTypes { get; set; }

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
