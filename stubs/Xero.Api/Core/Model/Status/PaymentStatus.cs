// Stand-in for the Xero .NET SDK and the Xero API: payment statuses (Xero's names AUTHORISED, DELETED).
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model.Status
{
    public enum PaymentStatus
    {
        [EnumMember(Value = "AUTHORISED")]
        Authorised,
        [EnumMember(Value = "DELETED")]
        Deleted,
    }
}
