// Stand-in for the SystemAccess sign-in service's contracts (not rebuilt): the user token that
// the FTX service receives from Authenticate, with the members its callers read and set.
using System.Runtime.Serialization;

namespace Sellaza.Epayment.SystemAccess.Service.DataContracts
{
    /// <summary>
    /// A signed-in user: the token string and who it stands for.
    /// </summary>
    [DataContract]
    public class UserTokenDTO
    {
        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public string Culture { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public int LoginDomainId { get; set; }

        [DataMember]
        public bool DeviceIsTrusted { get; set; }

        [DataMember]
        public int CommunityId { get; set; }

        [DataMember]
        public int CurrentMandatorId { get; set; }
    }
}
