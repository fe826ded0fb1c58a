// Stand-in for the Xero .NET SDK and the Xero API: the OAuth 1.0a RSA-SHA1 signer of private applications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xero.Api.Infrastructure.Interfaces;

namespace Xero.Api.Infrastructure.OAuth.Signing
{
    public class RsaSha1Signer
    {
        // Returns the Authorization header of the request: the OAuth parameters and their RSA-SHA1 signature.
        public string CreateSignature(X509Certificate2 certificate, IToken token, Uri uri, string verb)
        {
            var oauth_parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", token.ConsumerKey ?? ""),
                new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N")),
                new KeyValuePair<string, string>("oauth_signature_method", "RSA-SHA1"),
                new KeyValuePair<string, string>("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()),
                new KeyValuePair<string, string>("oauth_version", "1.0"),
            };
            if (!string.IsNullOrEmpty(token.TokenKey))
            {
                oauth_parameters.Add(new KeyValuePair<string, string>("oauth_token", token.TokenKey));
            }

            var signature_base = SignatureBase(uri, verb, oauth_parameters);
            byte[] signature;
            using (var rsa = certificate.GetRSAPrivateKey())
            {
                if (rsa == null)
                {
                    throw new CryptographicException("The certificate has no RSA private key to sign with.");
                }

                signature = rsa.SignData(Encoding.ASCII.GetBytes(signature_base), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }

            oauth_parameters.Add(new KeyValuePair<string, string>("oauth_signature", Convert.ToBase64String(signature)));
            return "OAuth " + string.Join(", ", oauth_parameters.Select(parameter => parameter.Key + "=\"" + Encode(parameter.Value) + "\""));
        }

        // RFC 5849 3.4.1: verb, base string URI and normalised parameters (the query's and the OAuth ones), each encoded.
        private static string SignatureBase(Uri uri, string verb, IEnumerable<KeyValuePair<string, string>> oauth_parameters)
        {
            var parameters = new List<KeyValuePair<string, string>>(oauth_parameters);
            foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                var name = equals < 0 ? pair : pair.Substring(0, equals);
                var value = equals < 0 ? "" : pair.Substring(equals + 1);
                parameters.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
            }

            var normalised = string.Join("&", parameters
                .Select(parameter => new KeyValuePair<string, string>(Encode(parameter.Key), Encode(parameter.Value)))
                .OrderBy(parameter => parameter.Key, StringComparer.Ordinal)
                .ThenBy(parameter => parameter.Value, StringComparer.Ordinal)
                .Select(parameter => parameter.Key + "=" + parameter.Value));

            var base_uri = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() + (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            return verb.ToUpperInvariant() + "&" + Encode(base_uri) + "&" + Encode(normalised);
        }

        // RFC 3986 percent-encoding of UTF-8 bytes; only the unreserved characters stay as they are.
        internal static string Encode(string value)
        {
            var encoded = new StringBuilder();
            foreach (var octet in Encoding.UTF8.GetBytes(value ?? ""))
            {
                var character = (char)octet;
                if ((character >= 'A' && character <= 'Z') || (character >= 'a' && character <= 'z') || (character >= '0' && character <= '9')
                    || character == '-' || character == '.' || character == '_' || character == '~')
                {
                    encoded.Append(character);
                }
                else
                {
                    encoded.Append('%').Append(octet.ToString("X2"));
                }
            }

            return encoded.ToString();
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace("+", "%20"));
        }
    }
}
