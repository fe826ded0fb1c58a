// Stand-in for the Xero .NET SDK and the Xero API: invoice types (Xero's names ACCPAY, ACCREC).
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model.Types
{
    public enum InvoiceType
    {
        [EnumMember(Value = "ACCPAY")]
        AccountsPayable,
        [EnumMember(Value = "ACCREC")]
        AccountsReceivable,
    }
}
