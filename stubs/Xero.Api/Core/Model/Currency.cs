// Stand-in for the Xero .NET SDK and the Xero API: a currency the organisation uses.
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class Currency
    {
        [DataMember(Name = "Code")]
        public string Code { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }
    }
}
