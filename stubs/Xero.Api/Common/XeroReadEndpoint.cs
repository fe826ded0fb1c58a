// Stand-in for the Xero .NET SDK and the Xero API: an endpoint that reads records (where clause, Find) and creates them.
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Core.Request;
using Xero.Api.Infrastructure.Exceptions;
using Xero.Api.Infrastructure.OAuth.Signing;

namespace Xero.Api.Common
{
    public abstract class XeroReadEndpoint<TEndpoint, TResult>
        where TEndpoint : class
    {
        public const int PageSize = 100;

        private readonly OrganisationClient _client;
        private readonly string _path;
        private string _where;
        private int? _page;

        private protected XeroReadEndpoint(OrganisationClient client, string path)
        {
            _client = client;
            _path = path;
        }

        private protected OrganisationClient Client
        {
            get { return _client; }
        }

        public void ClearQueryString()
        {
            _where = null;
            _page = null;
        }

        public TEndpoint Where(string where)
        {
            _where = where;
            return this as TEndpoint;
        }

        // One GET request: the records matching the where clause, only the set page's 100 when a page is set.
        public IEnumerable<TResult> Find()
        {
            var query = new List<string>();
            if (!string.IsNullOrEmpty(_where))
            {
                query.Add("where=" + RsaSha1Signer.Encode(_where));
            }

            if (_page.HasValue)
            {
                query.Add("page=" + _page.Value);
            }

            var organisation = _client.Send("GET", _path, string.Join("&", query));
            var records = WhereClause.Filter(Records(organisation), _where);
            if (_page.HasValue)
            {
                records = records.Skip((Math.Max(_page.Value, 1) - 1) * PageSize).Take(PageSize).ToList();
            }

            return records;
        }

        private protected void SetPage(int page)
        {
            _page = page;
        }

        private protected abstract List<TResult> Records(Organisation organisation);

        // One PUT request: checks the record (a copy of it) like Xero, stores it and saves the organisation; returns the stored record.
        private protected TResult Add(TResult record, Action<RecordValidator, TResult, Organisation> prepare)
        {
            var organisation = _client.Send("PUT", _path, null);
            var stored = _client.Mapper.From<TResult>(_client.Mapper.To(record));
            var validator = new RecordValidator(organisation);
            prepare(validator, stored, organisation);
            if (validator.Errors.Count > 0)
            {
                throw new ValidationException(validator.Errors);
            }

            Records(organisation).Add(stored);
            _client.Save(organisation);
            return stored;
        }
    }
}
