/*
 * Signs Xero requests with RSA-SHA1 using the private application's certificate. The token it
 * builds uses the consumer key as its token key instead of a per-user token. GetToken returns
 * null, so no user token is fetched.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Xero.Api.Infrastructure.Interfaces;
using Xero.Api.Infrastructure.OAuth;
using Xero.Api.Infrastructure.OAuth.Signing;

namespace PriraTor.Connectors.Xero.Library.OAuth
{
  public class PrivateAuthenticator : IAuthenticator
  {
    private readonly X509Certificate2 _certificate;

    public PrivateAuthenticator(SigningCertificate signing_certificate)
    {
      // The certificate is taken once, at construction, and every later signature uses it.
      _certificate = signing_certificate.Certificate;
    }

    public string GetSignature(IConsumer consumer, IUser user, Uri uri, string verb, IConsumer consumer1)
    {
      var token = new Token
      {
        ConsumerKey = consumer.ConsumerKey,
        ConsumerSecret = consumer.ConsumerSecret,
        TokenKey = consumer.ConsumerKey,
      };

      var signer = new RsaSha1Signer();
      var signature = signer.CreateSignature(_certificate, token, uri, verb);

      return signature;
    }

    public X509Certificate Certificate
    {
      get { return _certificate; }
    }

    public IToken GetToken(IConsumer consumer, IUser user)
    {
      return null;
    }

    public IUser User { set; get; }
  }
}
