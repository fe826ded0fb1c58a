// Stand-in for the Xero .NET SDK and the Xero API: the PurchaseOrders endpoint (read by page).
using System.Collections.Generic;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    /// <summary>
    /// This stub has no Create, unlike Xero, which accepts new purchase orders.
    /// </summary>
    public class PurchaseOrdersEndpoint : XeroPagedEndpoint<IPurchaseOrdersEndpoint, PurchaseOrder>, IPurchaseOrdersEndpoint
    {
        internal PurchaseOrdersEndpoint(OrganisationClient client)
            : base(client, "PurchaseOrders")
        {
        }

        private protected override List<PurchaseOrder> Records(Organisation organisation)
        {
            return organisation.PurchaseOrders;
        }
    }
}
