// Stand-in for the SystemAccess sign-in service's contracts (not rebuilt): the token service
// that the FTX service asks to authenticate a caller's token.
using System.ServiceModel;
using System.Threading.Tasks;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;

namespace Sellaza.Epayment.SystemAccess.Service.ServiceContracts
{
    [ServiceContract]
    public interface ISystemTokenService
    {
        /// <summary>
        /// Answers the user the token stands for, or null when the token is not accepted.
        /// </summary>
        [OperationContract]
        Task<UserTokenDTO> Authenticate(string token);
    }
}
