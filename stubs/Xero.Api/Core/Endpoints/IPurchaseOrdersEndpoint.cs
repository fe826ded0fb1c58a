// Stand-in for the Xero .NET SDK and the Xero API: the PurchaseOrders endpoint as the connector sees it.
using System.Collections.Generic;
using Xero.Api.Core.Model;

namespace Xero.Api.Core.Endpoints
{
    public interface IPurchaseOrdersEndpoint
    {
        void ClearQueryString();

        IPurchaseOrdersEndpoint Where(string where);

        IPurchaseOrdersEndpoint Page(int page);

        IEnumerable<PurchaseOrder> Find();
    }
}
