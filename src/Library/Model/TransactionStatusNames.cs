/*
 * Maps bank transaction status names to the SDK's BankTransactionStatus enum, ignoring case; only
 * the two listed names are accepted, and anything else throws.
 */
using System;

using Xero.Api.Core.Model.Status;

namespace PriraTor.Connectors.Xero.Library.Model
{
  public class TransactionStatusNames
  {
    public const string Authorised = "AUTHORISED";
    public const string Deleted = "DELETED";

    public static BankTransactionStatus ToEnum(string input_value)
    {
      if (!string.IsNullOrEmpty(input_value))
      {
        switch (input_value.ToUpper())
        {
          case Authorised:
            return BankTransactionStatus.Authorised;
          case Deleted:
            return BankTransactionStatus.Deleted;
        }
      }

      throw new Exception("Unknown transaction status name: " + input_value);
    }
  }
}
