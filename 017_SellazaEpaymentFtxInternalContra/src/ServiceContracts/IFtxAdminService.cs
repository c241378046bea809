/*
 * Declares the WCF contract of the admin service: lists of protocols, authentication methods and
 * partners, upkeep of proxies and contracts, and the contract set-up dialog. Every operation
 * returns a task and declares ServiceExceptionDTO as its fault. The set-up operations form a
 * conversation. A first page leads to next pages or activities, each taking back the edited state
 * of the previous step. The initialisation of a saved contract is started and then continued on
 * its id.
 */
namespace Sellaza.Epayment.Ftx.ServiceContracts
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Protocol, partner, proxy and contract administration and the contract set-up dialog: the
    /// operations of FtxAdminService.
    /// </summary>
    [ServiceContract]
    public interface IFtxAdminService
    {
        #region Lists

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<ProtocolDTO>> GetProtocolList();

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<AuthenticationMethodDTO>> GetAuthenticationMethodList();

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<PartnerDTO>> GetPartnerList();

        #endregion

        #region Proxies

        /// <summary>
        /// A paged list: sort, skip and take select an ordered slice.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<ProxyDTO>> GetProxyList(string sort, int skip, int take);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task DeleteProxy(Guid proxyId);

        /// <summary>
        /// The variant of DeleteProxy for ids that may not exist.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task DeleteProxyIfExists(Guid proxyId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SaveProxy(ProxyDTO proxy);

        #endregion

        #region Contracts

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<ContractDTO>> GetContractList(string sort, int skip, int take);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task DeleteContract(Guid contractId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task DeleteContractIfExists(Guid contractId);

        /// <summary>
        /// overwriteDoubles is passed with every save, and the result reports the contract's
        /// initialisation state.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<InitStateDTO> SaveContract(ContractDetailDTO contract, bool overwriteDoubles);

        /// <summary>
        /// Saves a contract together with the set-up pages that carry its protocol values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<InitStateDTO> SaveContractExt(ContractDetailDTO contract, List<MetaDataPageDTO> metaData, bool overwriteDoubles);

        /// <summary>
        /// Returns a new contract detail for a partner, protocol type and authentication mode.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ContractDetailDTO> CreateContract(string partnerId, ContractTypeDTO type, AuthModeDTO mode);

        #endregion

        #region Contract set-up

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<EditMetaDataPageDTO> GetFirstMetaDataPage(ContractDetailDTO contract);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<EditMetaDataPageDTO> GetNextMetaDataPage(EditMetaDataPageDTO data);

        /// <summary>
        /// Runs an activity on the current page and returns the page state that follows.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<EditMetaDataPageDTO> DoActivity(EditMetaDataPageDTO data, MetaDataActivityDTO act);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<InitContractDTO> StartInitContract(Guid contractId);

        /// <summary>
        /// Each step sends back the page, the chosen buttons and the activity from the step before.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<InitContractDTO> ContinueInitContract(Guid contractId, MetaDataPageDTO metaPage, MetaDataChoiceDTO buttons, MetaDataActivityDTO act);

        #endregion
    }
}
