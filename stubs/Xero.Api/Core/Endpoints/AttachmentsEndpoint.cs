// Stand-in for the Xero .NET SDK and the Xero API: the Attachments endpoint (add a file to a record, replacing one of the same name).
using System;
using System.Linq;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Types;
using Xero.Api.Core.Request;
using Xero.Api.Infrastructure.Exceptions;
using Xero.Api.Infrastructure.OAuth.Signing;

namespace Xero.Api.Core.Endpoints
{
    public class AttachmentsEndpoint
    {
        private readonly OrganisationClient _client;

        internal AttachmentsEndpoint(OrganisationClient client)
        {
            _client = client;
        }

        // One POST request to {endpoint}/{parent_id}/Attachments/{file name}.
        public Attachment AddOrReplace(Attachment attachment, AttachmentEndpointType endpoint_type, Guid parent_id, bool include_online)
        {
            var path = endpoint_type + "/" + parent_id.ToString("D") + "/Attachments/" + RsaSha1Signer.Encode(attachment.FileName);
            var organisation = _client.Send("POST", path, include_online ? "IncludeOnline=true" : null);

            bool parent_exists;
            switch (endpoint_type)
            {
                case AttachmentEndpointType.Invoices:
                    parent_exists = organisation.Invoices.Any(invoice => invoice.Id == parent_id);
                    break;
                case AttachmentEndpointType.BankTransactions:
                    parent_exists = organisation.BankTransactions.Any(bank_transaction => bank_transaction.Id == parent_id);
                    break;
                case AttachmentEndpointType.CreditNotes:
                    parent_exists = organisation.CreditNotes.Any(credit_note => credit_note.Id == parent_id);
                    break;
                // Any other record kind is reported as not found in this stub, whereas the Xero
                // API also takes attachments on other records such as contacts, accounts and
                // purchase orders.
                default:
                    parent_exists = false;
                    break;
            }

            if (!parent_exists)
            {
                throw new NotFoundException("The resource you're looking for cannot be found: " + endpoint_type + " has no record with id " + parent_id.ToString("D") + ".");
            }

            var stored = _client.Mapper.From<Attachment>(_client.Mapper.To(attachment));
            stored.Id = Guid.NewGuid();
            stored.ParentEndpoint = endpoint_type;
            stored.ParentId = parent_id;
            stored.IncludeOnline = include_online;
            organisation.Attachments.RemoveAll(existing => existing.ParentEndpoint == endpoint_type && existing.ParentId == parent_id
                && string.Equals(existing.FileName, stored.FileName, StringComparison.OrdinalIgnoreCase));
            organisation.Attachments.Add(stored);
            _client.Save(organisation);
            return stored;
        }
    }
}
