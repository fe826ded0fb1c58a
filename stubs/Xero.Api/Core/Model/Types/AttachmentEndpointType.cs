// Stand-in for the Xero .NET SDK and the Xero API: the kinds of record an attachment can be added to.
namespace Xero.Api.Core.Model.Types
{
    /// <summary>
    /// Xero also takes attachments on other records, such as contacts and accounts.
    /// </summary>
    public enum AttachmentEndpointType
    {
        Invoices,
        BankTransactions,
        CreditNotes,
    }
}
