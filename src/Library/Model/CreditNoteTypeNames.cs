/*
 * Maps credit note type names to the Xero SDK's CreditNoteType enum, ignoring case via ToUpper;
 * null, empty or unknown names throw an exception that quotes the input.
 */
using System;

using Xero.Api.Core.Model.Types;

namespace PriraTor.Connectors.Xero.Library.Model
{
  public class CreditNoteTypeNames
  {
    public const string AccountsPayable = "ACCPAYCREDIT";
    public const string AccountsReceivable = "ACCRECCREDIT";

    /// <summary>
    /// For example, "accpaycredit" maps to AccountsPayable.
    /// </summary>
    public static CreditNoteType ToEnum(string input_value)
    {
      if(!string.IsNullOrEmpty(input_value))
      {
        switch (input_value.ToUpper())
        {
          case CreditNoteTypeNames.AccountsPayable:
            return CreditNoteType.AccountsPayable;
          case CreditNoteTypeNames.AccountsReceivable:
            return CreditNoteType.AccountsReceivable;
        }
      }

      throw new Exception("Unknown credit note type name: " + input_value);
    }
  }
}
