// Stand-in for the Xero .NET SDK and the Xero API: a credit note (ACCPAYCREDIT or ACCRECCREDIT).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;

namespace Xero.Api.Core.Model
{
    /// <summary>
    /// Unlike Xero's credit note, this one has no SubTotal, TotalTax, Total or RemainingCredit
    /// fields.
    /// </summary>
    [DataContract]
    public class CreditNote
    {
        [DataMember(Name = "CreditNoteID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "CreditNoteNumber")]
        public string Number { get; set; }

        [DataMember(Name = "Type")]
        public CreditNoteType Type { get; set; }

        [DataMember(Name = "Status")]
        public InvoiceStatus Status { get; set; }

        [DataMember(Name = "Contact")]
        public Contact Contact { get; set; }

        [DataMember(Name = "Reference")]
        public string Reference { get; set; }

        [DataMember(Name = "Date")]
        public DateTime? Date { get; set; }

        [DataMember(Name = "CurrencyCode")]
        public string CurrencyCode { get; set; }

        [DataMember(Name = "CurrencyRate")]
        public decimal? CurrencyRate { get; set; }

        [DataMember(Name = "LineAmountTypes")]
        public LineAmountType LineAmountTypes { get; set; }

        [DataMember(Name = "LineItems")]
        public List<LineItem> LineItems { get; set; }
    }
}
