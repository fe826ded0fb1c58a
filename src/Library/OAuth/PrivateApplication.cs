/*
 * Builds a Xero core API client for a private application: Create wraps the signing certificate in
 * a PrivateAuthenticator and passes it, the consumer and the user agent to the base API at the
 * fixed Xero address.
 */
using Xero.Api.Core;
using Xero.Api.Infrastructure.OAuth;
using Xero.Api.Serialization;

namespace PriraTor.Connectors.Xero.Library.OAuth
{
  internal class PrivateApplication : XeroCoreApi
  {
    private const string BASE_URI = "https://api.xero.com";

    /// <summary>
    /// One mapper instance is shared by every application and passed to the base for both of its
    /// mapper arguments.
    /// </summary>
    private static readonly DefaultMapper _mapper = new DefaultMapper();

    internal static PrivateApplication Create(string user_agent, Consumer consumer, SigningCertificate certificate)
    {
      var authenticator = new PrivateAuthenticator(certificate);      
      return new PrivateApplication(user_agent, consumer, authenticator);
    }

    private PrivateApplication(string user_agent, Consumer consumer, PrivateAuthenticator authenticator) : base(BASE_URI, authenticator, consumer, null, _mapper, _mapper)
    {
      base.UserAgent = user_agent;
    }
  }
}
