// Stand-in for the Xero .NET SDK and the Xero API: an error answer from the Xero API, with its HTTP status.
using System;
using System.Net;

namespace Xero.Api.Infrastructure.Exceptions
{
    public class XeroApiException : Exception
    {
        public XeroApiException(HttpStatusCode code, string message)
            : base(message)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; }
    }
}
