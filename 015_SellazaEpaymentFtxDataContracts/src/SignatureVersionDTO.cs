/*
 * Lists three signature versions, A004 to A006, numbered 0 to 2, each with matching EnumMember
 * text.
 */
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum SignatureVersionDTO
    {
        [EnumMember(Value = "A004")]
        A004,
        [EnumMember(Value = "A005")]
        A005,
        [EnumMember(Value = "A006")]
        A006
    }
}
