// Stand-in for the Xero .NET SDK and the Xero API: invoice and credit note statuses (Xero's names DRAFT, AUTHORISED, ...).
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model.Status
{
    public enum InvoiceStatus
    {
        [EnumMember(Value = "DRAFT")]
        Draft,
        [EnumMember(Value = "SUBMITTED")]
        Submitted,
        [EnumMember(Value = "DELETED")]
        Deleted,
        [EnumMember(Value = "AUTHORISED")]
        Authorised,
        [EnumMember(Value = "PAID")]
        Paid,
        [EnumMember(Value = "VOIDED")]
        Voided,
    }
}
