/*
 * Maps the eight bank transaction type names to the Xero SDK's BankTransactionType enum, ignoring
 * case via ToUpper.
 */
using System;

using Xero.Api.Core.Model.Types;

namespace PriraTor.Connectors.Xero.Library.Model
{
  public class TransactionTypeNames
  {
    public const string Receive = "RECEIVE";
    /// <summary>
    /// The variant names join direction and kind with a hyphen, and the match must be exact apart
    /// from case.
    /// </summary>
    public const string ReceiveOverpayment = "RECEIVE-OVERPAYMENT";
    public const string ReceivePrepayment = "RECEIVE-PREPAYMENT";
    public const string Spend = "SPEND";
    public const string SpendOverpayment = "SPEND-OVERPAYMENT";
    public const string SpendPrepayment = "SPEND-PREPAYMENT";
    public const string ReceiveTransfer = "RECEIVE-TRANSFER";
    public const string SpendTransfer = "SPEND-TRANSFER";

    /// <summary>
    /// For example, "spend-transfer" maps to BankTransactionType.SpendTransfer, while "Transfer" on
    /// its own, or a name with spaces instead of hyphens, throws. Null or empty input also throws,
    /// with the value quoted in the message.
    /// </summary>
    public static BankTransactionType ToEnum(string input_value)
    {
      if (!string.IsNullOrEmpty(input_value))
      {
        switch (input_value.ToUpper())
        {
          case TransactionTypeNames.Receive:
            return BankTransactionType.Receive;
          case TransactionTypeNames.ReceiveOverpayment:
            return BankTransactionType.ReceiveOverpayment;
          case TransactionTypeNames.ReceivePrepayment:
            return BankTransactionType.ReceivePrepayment;          
          case TransactionTypeNames.ReceiveTransfer:
            return BankTransactionType.ReceiveTransfer;
          case TransactionTypeNames.Spend:
            return BankTransactionType.Spend;
          case TransactionTypeNames.SpendOverpayment:
            return BankTransactionType.SpendOverpayment;
          case TransactionTypeNames.SpendPrepayment:
            return BankTransactionType.SpendPrepayment;          
          case TransactionTypeNames.SpendTransfer:
            return BankTransactionType.SpendTransfer;
        }
      }

      throw new Exception("Unknown transaction type name: " + input_value);
    }
  }
}
