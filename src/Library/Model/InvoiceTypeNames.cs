/*
 * Maps the invoice type names to the Xero SDK's InvoiceType enum, ignoring case via ToUpper; null,
 * empty or unknown names throw, with the input quoted in the message.
 */
using System;

using Xero.Api.Core.Model.Types;

namespace PriraTor.Connectors.Xero.Library.Model
{
  public class InvoiceTypeNames
  {
    public const string AccountsPayable = "ACCPAY";
    public const string AccountsReceivable = "ACCREC";

    public static InvoiceType ToEnum(string input_value)
    {
      if (!string.IsNullOrEmpty(input_value))
      {
        switch (input_value.ToUpper())
        {
          case InvoiceTypeNames.AccountsPayable:
            return InvoiceType.AccountsPayable;
          case InvoiceTypeNames.AccountsReceivable:
            return InvoiceType.AccountsReceivable;
        }
      }

      throw new Exception("Unknown invoice type name: " + input_value);
    }  
  }
}
