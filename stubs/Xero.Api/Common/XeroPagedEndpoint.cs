// Stand-in for the Xero .NET SDK and the Xero API: a read endpoint whose Find can be limited to one page of 100 records.
using Xero.Api.Core.Request;

namespace Xero.Api.Common
{
    public abstract class XeroPagedEndpoint<TEndpoint, TResult> : XeroReadEndpoint<TEndpoint, TResult>
        where TEndpoint : class
    {
        private protected XeroPagedEndpoint(OrganisationClient client, string path)
            : base(client, path)
        {
        }

        // Pages count from 1.
        public TEndpoint Page(int page)
        {
            SetPage(page);
            return this as TEndpoint;
        }
    }
}
