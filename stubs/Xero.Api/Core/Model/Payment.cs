// Stand-in for the Xero .NET SDK and the Xero API: a payment of an invoice, made to or from an account.
using System;
using System.Runtime.Serialization;
using Xero.Api.Core.Model.Status;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class Payment
    {
        [DataMember(Name = "PaymentID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        /// <summary>
        /// This stub links payments only to invoices; Xero also takes payments against credit
        /// notes, prepayments and overpayments.
        /// </summary>
        [DataMember(Name = "Invoice")]
        public Invoice Invoice { get; set; }

        [DataMember(Name = "Account")]
        public Account Account { get; set; }

        [DataMember(Name = "Date")]
        public DateTime? Date { get; set; }

        [DataMember(Name = "Amount")]
        public decimal? Amount { get; set; }

        [DataMember(Name = "CurrencyRate")]
        public decimal? CurrencyRate { get; set; }

        [DataMember(Name = "Reference")]
        public string Reference { get; set; }

        [DataMember(Name = "IsReconciled")]
        public bool? IsReconciled { get; set; }

        [DataMember(Name = "Status")]
        public PaymentStatus Status { get; set; }
    }
}
