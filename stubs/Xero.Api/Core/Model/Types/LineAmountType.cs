// Stand-in for the Xero .NET SDK and the Xero API: whether line amounts include tax (Xero's names Exclusive, Inclusive, NoTax).
using System.Runtime.Serialization;

namespace Xero.Api.Core.Model.Types
{
    public enum LineAmountType
    {
        [EnumMember(Value = "Exclusive")]
        Exclusive,
        [EnumMember(Value = "Inclusive")]
        Inclusive,
        [EnumMember(Value = "NoTax")]
        NoTax,
    }
}
