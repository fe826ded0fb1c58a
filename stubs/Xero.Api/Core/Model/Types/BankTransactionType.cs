// Stand-in for the Xero .NET SDK and the Xero API: bank transaction types (Xero's names RECEIVE, SPEND, ...).
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model.Types
{
    public enum BankTransactionType
    {
        [EnumMember(Value = "RECEIVE")]
        Receive,
        [EnumMember(Value = "RECEIVE-OVERPAYMENT")]
        ReceiveOverpayment,
        [EnumMember(Value = "RECEIVE-PREPAYMENT")]
        ReceivePrepayment,
        [EnumMember(Value = "RECEIVE-TRANSFER")]
        ReceiveTransfer,
        [EnumMember(Value = "SPEND")]
        Spend,
        [EnumMember(Value = "SPEND-OVERPAYMENT")]
        SpendOverpayment,
        [EnumMember(Value = "SPEND-PREPAYMENT")]
        SpendPrepayment,
        [EnumMember(Value = "SPEND-TRANSFER")]
        SpendTransfer,
    }
}
