// Stand-in for the Xero .NET SDK and the Xero API: the Invoices endpoint as the connector sees it.
using System.Collections.Generic;
using Xero.Api.Core.Model;

namespace Xero.Api.Core.Endpoints
{
    public interface IInvoicesEndpoint
    {
        void ClearQueryString();

        IInvoicesEndpoint Where(string where);

        IInvoicesEndpoint Page(int page);

        IEnumerable<Invoice> Find();

        Invoice Create(Invoice invoice);
    }
}
