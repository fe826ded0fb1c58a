// Stand-in for the Xero .NET SDK and the Xero API: an inventory item.
using System;
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class Item
    {
        [DataMember(Name = "ItemID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "Code")]
        public string Code { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }
    }
}
