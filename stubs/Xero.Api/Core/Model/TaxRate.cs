// Stand-in for the Xero .NET SDK and the Xero API: a tax rate.
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class TaxRate
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "TaxType")]
        public string TaxType { get; set; }

        [DataMember(Name = "DisplayTaxRate")]
        public decimal DisplayTaxRate { get; set; }
    }
}
