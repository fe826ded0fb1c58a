// Stand-in for the Xero .NET SDK and the Xero API: a contact (customer or supplier).
using System;
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class Contact
    {
        [DataMember(Name = "ContactID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "EmailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "TaxNumber")]
        public string TaxNumber { get; set; }

        [DataMember(Name = "IsCustomer", EmitDefaultValue = false)]
        public bool IsCustomer { get; set; }

        [DataMember(Name = "IsSupplier", EmitDefaultValue = false)]
        public bool IsSupplier { get; set; }
    }
}
