// Stand-in for the Xero .NET SDK and the Xero API: one tracking category of a line, with the option chosen.
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class ItemTrackingCategory
    {
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Option")]
        public string Option { get; set; }
    }
}
