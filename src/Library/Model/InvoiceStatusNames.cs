/*
 * Maps invoice status names to the Xero SDK's InvoiceStatus enum, ignoring case via ToUpper.
 */
using System;

using Xero.Api.Core.Model.Status;

namespace PriraTor.Connectors.Xero.Library.Model
{
  public class InvoiceStatusNames
  {
    public const string Draft = "DRAFT";
    public const string Submitted = "SUBMITTED";
    public const string Deleted = "DELETED";
    public const string Authorised = "AUTHORISED";
    public const string Paid = "PAID";
    public const string Voided = "VOIDED";

    /// <summary>
    /// Each of the six names maps to the enum member of the same meaning; for example, "Authorised"
    /// becomes InvoiceStatus.Authorised. Null, empty or unrecognised input throws, with the value
    /// quoted in the message.
    /// </summary>
    public static InvoiceStatus ToEnum(string input_value)
    {
      if(!string.IsNullOrEmpty(input_value))
      {
        switch (input_value.ToUpper())
        {
          case Draft:
            return InvoiceStatus.Draft;
          case Submitted:
            return InvoiceStatus.Submitted;
          case Deleted:
            return InvoiceStatus.Deleted;
          case Authorised:
            return InvoiceStatus.Authorised;
          case Paid:
            return InvoiceStatus.Paid;
          case Voided:
            return InvoiceStatus.Voided;            
        }
      }

      throw new Exception("Unknown invoice status name: " + input_value);
    }   
  }
}
