// Stand-in for the Xero .NET SDK and the Xero API: the Contacts endpoint as the connector sees it.
using System.Collections.Generic;
using Xero.Api.Core.Model;

namespace Xero.Api.Core.Endpoints
{
    public interface IContactsEndpoint
    {
        void ClearQueryString();

        IContactsEndpoint Where(string where);

        IContactsEndpoint Page(int page);

        IEnumerable<Contact> Find();

        Contact Create(Contact contact);
    }
}
