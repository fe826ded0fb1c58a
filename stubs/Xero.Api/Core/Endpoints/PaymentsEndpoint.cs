// Stand-in for the Xero .NET SDK and the Xero API: the Payments endpoint (read, create).
using System;
using System.Collections.Generic;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Request;

namespace Xero.Api.Core.Endpoints
{
    public class PaymentsEndpoint : XeroReadEndpoint<PaymentsEndpoint, Payment>
    {
        internal PaymentsEndpoint(OrganisationClient client)
            : base(client, "Payments")
        {
        }

        public Payment Create(Payment payment)
        {
            return Add(payment, (validator, stored, organisation) =>
            {
                stored.Invoice = validator.InvoiceReference(stored.Invoice);
                stored.Account = validator.PaymentAccountReference(stored.Account);
                stored.Id = Guid.NewGuid();
            });
        }

        private protected override List<Payment> Records(Organisation organisation)
        {
            return organisation.Payments;
        }
    }
}
