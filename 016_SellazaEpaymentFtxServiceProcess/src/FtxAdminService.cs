/*
 * Forwards administration requests for protocols, authentication methods, partners, proxies and
 * contracts to an FtxAdminImpl built from the connection string and the service context. Each
 * public method opens a Tracer scope named after itself and awaits the matching FtxAdminImpl
 * method. Any exception from that call is replaced by the one StandardFaultException returns.
 * InitImpl creates the implementation and stores it in _ftxAdminImpl and in the base field
 * _ftxBaseImpl, so this class and its base work on one shared instance. GetNextMetaDataPage and
 * DoActivity accept the same EditMetaDataPageDTO type they return, so a returned page can be
 * passed into the next call.
 */
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Common.Service;
using Sellaza.Epayment.DotNetExtensions.Interfaces;
using Sellaza.Epayment.Ftx.DataContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;

namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
    /// <summary>
    /// The only state this class holds is the implementation reference. The attributes silence a
    /// naming inspection and keep the class out of coverage reports.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [ExcludeFromCodeCoverage]
    public class FtxAdminService : FtxBaseService, IFtxAdminService
    {
        /// <summary>
        /// Null until InitImpl runs. Every public method dereferences it, so calling one earlier
        /// raises a NullReferenceException, which is then wrapped like any other failure.
        /// </summary>
        private FtxAdminImpl _ftxAdminImpl;

        public FtxAdminService():base()
        {
            // A missing token gets a new UserTokenDTO with culture "de-CH", so later reads of
            // UserToken.Culture or UserToken.Token do not hit null.
            if (ServiceContext.UserToken == null)
            {
                ServiceContext.UserToken = new UserTokenDTO {Culture = "de-CH"};
            }
            // When there is no token string, the context logger is replaced by a Tracer named
            // "Init". A token that is present leaves the current logger untouched.
            if (string.IsNullOrWhiteSpace(ServiceContext.UserToken.Token))
            {
                ServiceContext.Logger = new Tracer("Init");
            }
        }
        

        /// <summary>
        /// Applies the same token and logger defaults as the parameterless constructor once
        /// base(ctx) has run. Neither of these two constructors calls Init.
        /// </summary>
        public FtxAdminService(ServiceContext ctx) : base(ctx)
        {
            if (ServiceContext.UserToken == null)
            {
                ServiceContext.UserToken = new UserTokenDTO { Culture = "de-CH" };
            }
            if (string.IsNullOrWhiteSpace(ServiceContext.UserToken.Token))
            {
                ServiceContext.Logger = new Tracer("Init");
            }
        }

        public FtxAdminService(string token, string batchLogId, string dbConnect, string culture)
        {
            using (new Tracer("FtxAdminService.FtxAdminService"))
            {
                // A null, empty or whitespace batchLogId becomes Guid.Empty rather than failing to
                // parse.
                if (string.IsNullOrWhiteSpace(batchLogId))
                {
                    Init(token, Guid.Empty, dbConnect, culture);
                }
                else
                {
                    // Guid.Parse throws FormatException for text such as "abc". That exception is
                    // not caught here, so construction fails inside the Tracer scope.
                    Init(token, Guid.Parse(batchLogId), dbConnect, culture);
                }
            }
        }

        /// <summary>
        /// Takes a ready Guid, so no parsing happens and Guid.Empty is passed on unchanged.
        /// </summary>
        public FtxAdminService(string token, Guid batchLogId, string dbConnect, string culture)
        {
            using (new Tracer("FtxAdminService.FtxAdminService"))
            {
                Init(token, batchLogId, dbConnect, culture);
            }
        }

        protected override void InitImpl()
        {
            // The factory receives both the connection string and the context, which ties the
            // implementation to this service instance's database and user token.
            var helperMaker = new FtzalviRiaFactory(ConnectString, ServiceContext);
            _ftxAdminImpl = new FtxAdminImpl(helperMaker);
            // Assigning the same object to _ftxBaseImpl lets base members that use that field act
            // on the admin implementation.
            _ftxBaseImpl = _ftxAdminImpl;
        }

        /// <summary>
        /// Every wrapper below follows this pattern. The await sits inside the using block, so the
        /// Tracer is disposed only after the awaited task completes. A faulted task also reaches
        /// the catch, because await rethrows its exception.
        /// </summary>
        public async Task<ListResult<ProtocolDTO>> GetProtocolList()
        {
            using (new Tracer("FtxAdminService.GetProtocolList"))
            {
                try
                {
                    return await _ftxAdminImpl.GetProtocolList();
                }
                catch (Exception exp)
                {
                    // The caller receives the exception that StandardFaultException builds from
                    // exp, not exp itself.
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<ListResult<AuthenticationMethodDTO>> GetAuthenticationMethodList()
        {
            using (new Tracer("FtxAdminService.GetAuthenticationMethodList"))
            {
                try
                {
                    return await _ftxAdminImpl.GetAuthenticationMethodList();
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<ListResult<PartnerDTO>> GetPartnerList()
        {
            using (new Tracer("FtxAdminService.GetPartnerList"))
            {
                try
                {
                    return await _ftxAdminImpl.GetPartnerList();
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<ListResult<ProxyDTO>> GetProxyList(string sort, int skip, int take)
        {
            // The trace name carries the paging arguments. For example, GetProxyList("Name", 20,
            // 10) traces "FtxAdminService.GetProxyList(sort[Name], skip[20], take[10])", and a
            // null sort shows as empty brackets. No range checks are made here; the values pass
            // through unchanged.
            using (new Tracer(string.Format("FtxAdminService.GetProxyList(sort[{0}], skip[{1}], take[{2}])", sort, skip, take)))
            {
                try
                {
                    return await _ftxAdminImpl.GetProxyList(sort, skip, take);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task DeleteProxy(Guid proxyId)
        {
            using (new Tracer(string.Format("FtxAdminService.DeleteProxy(proxyId[{0}])", proxyId)))
            {
                try
                {
                    await _ftxAdminImpl.DeleteProxy(proxyId);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task DeleteProxyIfExists(Guid proxyId)
        {
            using (new Tracer(string.Format("FtxAdminService.DeleteProxyIfExists(proxyId[{0}])", proxyId)))
            {
                try
                {
                    // Whatever this call does for an id that does not exist is decided entirely by
                    // FtxAdminImpl; this wrapper only traces and wraps.
                    await _ftxAdminImpl.DeleteProxyIfExists(proxyId);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task SaveProxy(ProxyDTO proxy)
        {
            // A null proxy traces as "proxy[]" because string.Format renders null as empty. The
            // null is still forwarded to SaveProxy.
            using (new Tracer(string.Format("FtxAdminService.SaveProxy(proxy[{0}])", proxy == null ? null : proxy.Id.ToString())))
            {
                try
                {
                    await _ftxAdminImpl.SaveProxy(proxy);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<ListResult<ContractDTO>> GetContractList(string sort, int skip, int take)
        {
            using (new Tracer(string.Format("FtxAdminService.GetContractList(sort[{0}], skip[{1}], take[{2}])", sort, skip, take)))
            {
                try
                {
                    return await _ftxAdminImpl.GetContractList(sort, skip, take);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task DeleteContract(Guid contractId)
        {
            using (new Tracer(string.Format("FtxAdminService.DeleteContract(contractId[{0}])", contractId)))
            {
                try
                {
                    await _ftxAdminImpl.DeleteContract(contractId);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task DeleteContractIfExists(Guid contractId)
        {
            using (new Tracer(string.Format("FtxAdminService.DeleteContractIfExists(contractId[{0}])", contractId)))
            {
                try
                {
                    await _ftxAdminImpl.DeleteContractIfExists(contractId);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<InitStateDTO> SaveContract(ContractDetailDTO contract, bool overwriteDoubles)
        {
            using (new Tracer(string.Format("FtxAdminService.SaveContract(contract[{0}], overwriteDoubles[{1}])", contract == null ? null : contract.Id.ToString(), overwriteDoubles)))
            {
                try
                {
                    // overwriteDoubles is only traced and forwarded. The InitStateDTO from the
                    // implementation is returned as is.
                    return await _ftxAdminImpl.SaveContract(contract, overwriteDoubles);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<InitStateDTO> SaveContractExt(ContractDetailDTO contract, List<MetaDataPageDTO> metaData, bool overwriteDoubles)
        {
            // Only the contract id and the flag appear in the trace. The metaData list is not
            // checked here and may reach the implementation as null.
            using (new Tracer(string.Format("FtxAdminService.SaveContractExt(contract[{0}], overwriteDoubles[{1}])", contract == null ? null : contract.Id.ToString(), overwriteDoubles)))
            {
                try
                {
                    return await _ftxAdminImpl.SaveContractExt(contract, metaData, overwriteDoubles);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<ContractDetailDTO> CreateContract(string partnerId, ContractTypeDTO type, AuthModeDTO mode)
        {
            // type and mode appear in the trace through their ToString output, and partnerId is
            // forwarded without validation.
            using (new Tracer(string.Format("FtxAdminService.CreateContract(partnerId[{0}], type[{1}], mode[{2}])", partnerId, type, mode)))
            {
                try
                {
                    return await _ftxAdminImpl.CreateContract(partnerId, type, mode);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<EditMetaDataPageDTO> GetFirstMetaDataPage(ContractDetailDTO contract)
        {
            using (new Tracer(string.Format("FtxAdminService.GetFirstMetaDataPage(contract[{0}])", contract == null ? null : contract.Id.ToString())))
            {
                try
                {
                    return await _ftxAdminImpl.GetFirstMetaDataPage(contract);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<EditMetaDataPageDTO> GetNextMetaDataPage(EditMetaDataPageDTO data)
        {
            // The nested conditional yields null when either data or data.Contract is null, giving
            // "[]" in the trace instead of a NullReferenceException before the call.
            using (new Tracer(string.Format("FtxAdminService.GetNextMetaDataPage(data.Contrat[{0}])", data == null ? null : data.Contract == null ? null : data.Contract.Id.ToString())))
            {
                try
                {
                    return await _ftxAdminImpl.GetNextMetaDataPage(data);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<EditMetaDataPageDTO> DoActivity(EditMetaDataPageDTO data, MetaDataActivityDTO act)
        {
            // The activity argument is not traced; only the contract id of the page is.
            using (new Tracer(string.Format("FtxAdminService.DoActivity(data.Contract[{0}])", data == null ? null : data.Contract == null ? null : data.Contract.Id.ToString())))
            {
                try
                {
                    return await _ftxAdminImpl.DoActivity(data, act);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<InitContractDTO> StartInitContract(Guid contractId)
        {
            using (new Tracer(string.Format("FtxAdminService.StartInitContract(contractId[{0}])", contractId)))
            {
                try
                {
                    // The contract is identified by id alone, and the resulting InitContractDTO
                    // comes straight from the implementation.
                    return await _ftxAdminImpl.StartInitContract(contractId);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

        public async Task<InitContractDTO> ContinueInitContract(Guid contractId, MetaDataPageDTO metaPage, MetaDataChoiceDTO buttons, MetaDataActivityDTO act)
        {
            // Only contractId is traced. metaPage, buttons and act go to the implementation
            // unchanged, whether or not they are null.
            using (new Tracer(string.Format("FtxAdminService.ContinueInitContract(contractId[{0}])", contractId)))
            {
                try
                {
                    return await _ftxAdminImpl.ContinueInitContract(contractId, metaPage, buttons, act);
                }
                catch (Exception exp)
                {
                    throw StandardFaultException(exp);
                }
            }
        }

    }
}
