// Stand-in for the Xero .NET SDK and the Xero API: credit note types (Xero's names ACCPAYCREDIT, ACCRECCREDIT).
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model.Types
{
    public enum CreditNoteType
    {
        [EnumMember(Value = "ACCPAYCREDIT")]
        AccountsPayable,
        [EnumMember(Value = "ACCRECCREDIT")]
        AccountsReceivable,
    }
}
