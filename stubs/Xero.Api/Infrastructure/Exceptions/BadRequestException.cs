// Stand-in for the Xero .NET SDK and the Xero API: Xero's 400 for a request it cannot read (e.g. a bad where clause).
using System.Net;

namespace Xero.Api.Infrastructure.Exceptions
{
    public class BadRequestException : XeroApiException
    {
        public BadRequestException(string message)
            : base(HttpStatusCode.BadRequest, message)
        {
        }
    }
}
