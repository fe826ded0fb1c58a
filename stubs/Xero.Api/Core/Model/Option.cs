// Stand-in for the Xero .NET SDK and the Xero API: an option of a tracking category.
using System;
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class Option
    {
        [DataMember(Name = "TrackingOptionID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }
    }
}
