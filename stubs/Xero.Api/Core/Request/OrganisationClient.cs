// Stand-in for the Xero .NET SDK and the Xero API: a request to Xero: signed through the authenticator, checked like Xero, answered from the organisation file.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xero.Api.Infrastructure.Exceptions;
using Xero.Api.Infrastructure.Interfaces;
using Xero.Api.Serialization;

namespace Xero.Api.Core.Request
{
    public class OrganisationClient
    {
        public const string OrganisationFileVariable = "XERO_ORGANISATION_FILE";

        private readonly string _baseUri;
        private readonly IAuthenticator _authenticator;
        private readonly IConsumer _consumer;
        private readonly IUser _user;
        private readonly DefaultMapper _mapper;

        public OrganisationClient(string base_uri, IAuthenticator authenticator, IConsumer consumer, IUser user, DefaultMapper mapper)
        {
            _baseUri = base_uri;
            _authenticator = authenticator;
            _consumer = consumer;
            _user = user;
            _mapper = mapper ?? new DefaultMapper();
        }

        public DefaultMapper Mapper
        {
            get { return _mapper; }
        }

        // Signs the request (path under /api.xro/2.0/, query already encoded) and reads the organisation, refusing a consumer key it does not know.
        public Organisation Send(string verb, string path, string query)
        {
            var uri = new Uri(_baseUri.TrimEnd('/') + "/api.xro/2.0/" + path + (string.IsNullOrEmpty(query) ? "" : "?" + query));
            var authorization = _authenticator.GetSignature(_consumer, _user, uri, verb, _consumer);
            // In this stub every call reads the organisation from the local JSON file named by
            // XERO_ORGANISATION_FILE. The Xero API is a web service that answers over HTTP
            // instead.
            var organisation = Load();

            var key_match = Regex.Match(authorization ?? "", "oauth_consumer_key=\"([^\"]*)\"");
            if (!key_match.Success || string.IsNullOrEmpty(organisation.ConsumerKey)
                || Uri.UnescapeDataString(key_match.Groups[1].Value) != organisation.ConsumerKey)
            {
                throw new UnauthorizedException("oauth_problem=consumer_key_unknown&oauth_problem_advice=Consumer%20key%20was%20not%20recognised");
            }

            return organisation;
        }

        public void Save(Organisation organisation)
        {
            File.WriteAllText(FilePath(), _mapper.To(organisation));
        }

        private Organisation Load()
        {
            return _mapper.From<Organisation>(File.ReadAllText(FilePath())) ?? new Organisation();
        }

        private static string FilePath()
        {
            var path = Environment.GetEnvironmentVariable(OrganisationFileVariable);
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("The environment variable " + OrganisationFileVariable + " does not name the Xero organisation's JSON file.");
            }

            return path;
        }
    }
}
