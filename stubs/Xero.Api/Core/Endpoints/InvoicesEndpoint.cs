// Stand-in for the Xero .NET SDK and the Xero API: the Invoices endpoint (read by page, create).
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    public class InvoicesEndpoint : XeroPagedEndpoint<IInvoicesEndpoint, Invoice>, IInvoicesEndpoint
    {
        internal InvoicesEndpoint(OrganisationClient client)
            : base(client, "Invoices")
        {
        }

        public Invoice Create(Invoice invoice)
        {
            return Add(invoice, (validator, stored, organisation) =>
            {
                stored.Contact = validator.ContactReference(stored.Contact);
                validator.CheckCurrency(stored.CurrencyCode);
                validator.CheckLineItems(stored.LineItems);
                stored.Id = Guid.NewGuid();
                // Any type is numbered here with a fixed prefix, whereas Xero numbers only ACCREC
                // invoices, from the organisation's settings.
                if (string.IsNullOrEmpty(stored.Number))
                {
                    stored.Number = RecordValidator.NextNumber("INV-", organisation.Invoices.Select(existing => existing.Number));
                }
            });
        }

        private protected override List<Invoice> Records(Organisation organisation)
        {
            return organisation.Invoices;
        }
    }
}
