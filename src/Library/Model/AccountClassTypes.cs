/*
 * String constants for the five account class names the Xero API uses.
 */
namespace PriraTor.Connectors.Xero.Library.Model
{
  public class AccountClassTypes
  {
    public const string Asset = "ASSET";
    public const string Equity = "EQUITY";
    public const string Expense = "EXPENSE";
    public const string Liability = "LIABILITY";
    public const string Revenue = "REVENUE";
  }
}
