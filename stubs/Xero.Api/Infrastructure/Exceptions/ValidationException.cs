// Stand-in for the Xero .NET SDK and the Xero API: Xero's 400 ValidationException, listing every reason a record was refused.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xero.Api.Model;

namespace Xero.Api.Infrastructure.Exceptions
{
    public class ValidationException : XeroApiException
    {
        public ValidationException(List<ValidationError> validation_errors)
            : base(HttpStatusCode.BadRequest, "A validation exception occurred: " + string.Join(" ", validation_errors.Select(error => error.Message)))
        {
            ValidationErrors = validation_errors;
        }

        public List<ValidationError> ValidationErrors { get; }
    }
}
