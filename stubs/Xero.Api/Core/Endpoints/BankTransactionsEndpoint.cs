// Stand-in for the Xero .NET SDK and the Xero API: the BankTransactions endpoint (read, create).
using System;
using System.Collections.Generic;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    public class BankTransactionsEndpoint : XeroReadEndpoint<BankTransactionsEndpoint, BankTransaction>
    {
        internal BankTransactionsEndpoint(OrganisationClient client)
            : base(client, "BankTransactions")
        {
        }

        public BankTransaction Create(BankTransaction bank_transaction)
        {
            return Add(bank_transaction, (validator, stored, organisation) =>
            {
                stored.Contact = validator.ContactReference(stored.Contact);
                stored.BankAccount = validator.BankAccountReference(stored.BankAccount);
                validator.CheckCurrency(stored.CurrencyCode);
                validator.CheckLineItems(stored.LineItems);
                // Totals stay as sent in this stub, whereas Xero works out SubTotal, TotalTax and
                // Total from the lines.
                stored.Id = Guid.NewGuid();
            });
        }

        private protected override List<BankTransaction> Records(Organisation organisation)
        {
            return organisation.BankTransactions;
        }
    }
}
