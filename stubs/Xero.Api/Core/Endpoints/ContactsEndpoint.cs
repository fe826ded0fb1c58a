// Stand-in for the Xero .NET SDK and the Xero API: the Contacts endpoint (read by page, create).
using System;
using System.Collections.Generic;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    public class ContactsEndpoint : XeroPagedEndpoint<IContactsEndpoint, Contact>, IContactsEndpoint
    {
        internal ContactsEndpoint(OrganisationClient client)
            : base(client, "Contacts")
        {
        }

        public Contact Create(Contact contact)
        {
            return Add(contact, (validator, stored, organisation) =>
            {
                validator.CheckNewContact(stored);
                stored.Id = Guid.NewGuid();
            });
        }

        private protected override List<Contact> Records(Organisation organisation)
        {
            return organisation.Contacts;
        }
    }
}
