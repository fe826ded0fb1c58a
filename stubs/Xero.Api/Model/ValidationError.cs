// Stand-in for the Xero .NET SDK and the Xero API: one reason why Xero refused a record.
using System.Runtime.Serialization;

namespace Xero.Api.Model
{
    [DataContract]
    public class ValidationError
    {
        [DataMember(Name = "Message")]
        public string Message { get; set; }
    }
}
