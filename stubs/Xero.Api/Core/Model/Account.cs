// Stand-in for the Xero .NET SDK and the Xero API: an account of the chart of accounts.
using System;
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model
{
    [DataContract]
    public class Account
    {
        [DataMember(Name = "AccountID", EmitDefaultValue = false)]
        public Guid Id { get; set; }

        [DataMember(Name = "Code")]
        public string Code { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        // Xero's account type name, e.g. "BANK", "REVENUE", "EXPENSE".
        [DataMember(Name = "Type")]
        public string Type { get; set; }

        [DataMember(Name = "EnablePaymentsToAccount", EmitDefaultValue = false)]
        public bool EnablePaymentsToAccount { get; set; }
    }
}
