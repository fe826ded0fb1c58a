// Stand-in for the Xero .NET SDK and the Xero API: the CreditNotes endpoint (read, create).
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    public class CreditNotesEndpoint : XeroReadEndpoint<CreditNotesEndpoint, CreditNote>
    {
        internal CreditNotesEndpoint(OrganisationClient client)
            : base(client, "CreditNotes")
        {
        }

        public CreditNote Create(CreditNote credit_note)
        {
            return Add(credit_note, (validator, stored, organisation) =>
            {
                stored.Contact = validator.ContactReference(stored.Contact);
                validator.CheckCurrency(stored.CurrencyCode);
                validator.CheckLineItems(stored.LineItems);
                stored.Id = Guid.NewGuid();
                // Any type is numbered here with a fixed prefix, whereas Xero numbers only
                // ACCRECCREDIT, from the organisation's settings.
                if (string.IsNullOrEmpty(stored.Number))
                {
                    stored.Number = RecordValidator.NextNumber("CN-", organisation.CreditNotes.Select(existing => existing.Number));
                }
            });
        }

        private protected override List<CreditNote> Records(Organisation organisation)
        {
            return organisation.CreditNotes;
        }
    }
}
