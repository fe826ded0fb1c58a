// Stand-in for the Xero .NET SDK and the Xero API: a tracking category and its options.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class TrackingCategory
    {
        [DataMember(Name = "TrackingCategoryID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Options")]
        public List<Option> Options { get; set; }
    }
}
