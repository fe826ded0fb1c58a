// Stand-in for the Xero .NET SDK and the Xero API: Xero's 401 for a request it does not accept the signature of.
using System.Net;

namespace Xero.Api.Infrastructure.Exceptions
{
    public class UnauthorizedException : XeroApiException
    {
        public UnauthorizedException(string message)
            : base(HttpStatusCode.Unauthorized, message)
        {
        }
    }
}
