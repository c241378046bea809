/*
 * Holds the single authentication version X002, whose EnumMember attribute supplies its serialized
 * text.
 */
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum AuthenticationVersionDTO
    {
        [EnumMember(Value = "X002")]
        X002
    }
}
