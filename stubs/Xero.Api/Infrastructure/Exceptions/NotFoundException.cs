// Stand-in for the Xero .NET SDK and the Xero API: Xero's 404 for a record that does not exist.
using System.Net;

namespace Xero.Api.Infrastructure.Exceptions
{
    public class NotFoundException : XeroApiException
    {
        public NotFoundException(string message)
            : base(HttpStatusCode.NotFound, message)
        {
        }
    }
}
