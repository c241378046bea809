/*
 * Offers two versions, H003 at 0 and H004 at 1, each with matching EnumMember text.
 */
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    public enum EbicsVersionDTO
    {
        [EnumMember(Value = "H003")]
        H003,
        [EnumMember(Value = "H004")]
        H004
    }
}
