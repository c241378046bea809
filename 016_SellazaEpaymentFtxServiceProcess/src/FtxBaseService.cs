using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.Communication;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Common.Service;
using Sellaza.Epayment.DotNetExtensions;
using Sellaza.Epayment.DotNetExtensions.Interfaces;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.Data.Entities;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;
using Sellaza.Epayment.SystemAccess.Service.ServiceContracts;
using ContractTypeDTO = Sellaza.Epayment.Ftx.DataContracts.ContractTypeDTO;

namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
    /// <summary>The FTX base service.</summary>
    public abstract class FtxBaseService : ServiceBase, IFtxBaseService
    {
        /// <summary>The db connect.</summary>
        protected string dbConnect;

        /// <summary>The ftx base impl.</summary>
        protected Sellaza.Epayment.Ftx.Implementation.ProcessLogic.FtxBaseImpl _ftxBaseImpl;

        /// <summary>Initializes a new instance of the <see cref="FtxBaseService" /> class.</summary>
        public FtxBaseService()
        {
            // InitImpl is virtual and runs during base construction, so a derived override runs
            // before the derived constructor body has set its own fields.
            InitUserInfo();
            InitImpl();
        }

        /// <summary>Initializes a new instance of the <see cref="FtxBaseService" /> class.</summary>
        /// <param name="ctx">The CTX.</param>
        public FtxBaseService(ServiceContext ctx)
            : base(ctx)
        {
            InitUserInfo();
            InitImpl();
        }

        /// <summary>The batch the service was made for (Init), Guid.Empty for none.</summary>
        protected Guid BatchLogId { get; private set; }

        /// <summary>The init.</summary>
        /// <param name="token">The token.</param>
        /// <param name="batchLogId">The batch log id.</param>
        /// <param name="dbConnect">The db connect.</param>
        /// <param name="culture">The culture.</param>
        protected void Init(string token, Guid batchLogId, string dbConnect, string culture)
        {
            BatchLogId = batchLogId;
            using (new Tracer("FtxBaseService.Init"))
            {
                // A caller's token takes precedence. dbConnect and batchLogId are looked at only
                // when no token is given, so with a token this.dbConnect is never set here.
                if (!string.IsNullOrWhiteSpace(token))
                {
                    if (ServiceContext.UserToken != null)
                    {
                        ServiceContext.UserToken.Token = token;
                    }
                    // The raw token string is stored first on any existing token object and then
                    // replaced by the authenticated token. If LoadToken throws, the context is left
                    // holding only the raw string on the old token object.
                    ServiceContext.UserToken = LoadToken(ServiceContext, token, culture);
                }
                else if (!string.IsNullOrWhiteSpace(dbConnect))
                {
                    // Setting this.dbConnect makes ConnectString return it from now on, ahead of
                    // the configuration and login-domain lookups.
                    this.dbConnect = dbConnect;
                    // Guid.Empty means there is no batch job. The database is then not queried and
                    // no token is loaded.
                    if (batchLogId != Guid.Empty)
                    {
                        // An empty UserInfoContent is used because no user is known yet at this
                        // point. The user is only known once the batch log's token has been
                        // loaded.
                        using (var ctx = CreateFtxDbContext(this.dbConnect, new UserInfoContent(), ServiceContext.Logger))
                        {
                            var batchLog = BatchLog.Get(ctx, batchLogId);
                            // A batch log without a login token leaves UserToken as it was, and
                            // the null check below may then create an empty one.
                            if (!string.IsNullOrWhiteSpace(batchLog.LoginToken))
                            {
                                ServiceContext.UserToken = LoadToken(ServiceContext, batchLog.LoginToken, culture);
                            }
                        }
                    }
                }
                // Guarantees that UserToken is not null after Init, whichever branch ran, so later
                // code can read Culture and Token without a null check.
                if (ServiceContext.UserToken == null)
                {
                    ServiceContext.UserToken = new UserTokenDTO { Culture = culture };
                }

                // Without a token string, the context gets its own Tracer as its logger.
                if (string.IsNullOrWhiteSpace(ServiceContext.UserToken.Token))
                {
                    ServiceContext.Logger = new Tracer("Init");
                }
            }
        }

        /// <summary>The init user info.</summary>
        protected void InitUserInfo()
        {
        }

        /// <summary>The init impl.</summary>
        protected virtual void InitImpl()
        {
            // ConnectString is read once, when the factory is created. Because the constructors
            // call this before Init can set dbConnect, the factory gets the configuration or
            // login-domain value, not a later dbConnect.
            var factory = new FtzalviRiaFactory(ConnectString, ServiceContext);
            _ftxBaseImpl = new FtxBaseImpl(factory);
        }
        #region FtxBaseService Members

        // * *GetPartner*** (1 Methode)
        // *** FindPartner*** (1 Methode)
        // *** NeedsSecureClient*** (1 Methode)
        // *** NeedsLocalFtx*** (1 Methode)
        // *** GetProxyById*** (1 Methode)
        // *** FindProxyById*** (1 Methode)
        // *** ExistsProxyWithId*** (1 Methode)
        // *** GetProxyByName*** (1 Methode)
        // *** FindProxyByName*** (1 Methode)
        // *** GetContractById*** (1 Methode)
        // *** FindContractById*** (1 Methode)
        // *** ExistsContractWithId*** (1 Methode)
        // *** FindContractByNo*** (1 Methode)
        // *** GetMetaData*** (1 Methode)
        // *** GetSessions*** (1 Methode)
        // *** GetSessionsByContract*** (1 Methode)
        // *** StartUploadFile*** (1 Methode)
        // *** ContinueUploadFile*** (1 Methode)
        // *** DownloadFile*** (1 Methode)
        // *** DeleteFile*** (1 Methode)
        // *** GetFileInfo*** (1 Methode)
        // *** FindFileInfo*** (1 Methode)
        // *** AttachFile*** (1 Methode)
        // *** DetachFile*** (1 Methode)
        // *** GetAttachedFiles*** (1 Methode)
        // *** GetAttachedFilesByTag*** (1 Methode)
        // *** AttachFiles*** (1 Methode)
        // *** Reorganize*** (1 Methode)

        #region IFtxBaseService Members


        /// <summary>The get partner.</summary>
        /// <param name="id">The id.</param>
        /// <returns>The <see cref="Task" />.</returns>
        /// <exception cref="System.ServiceModel.FaultException&lt;Sellaza.Epayment.SystemAccess.Service.DataContracts.ExceptionDTO&gt;"></exception>
        public async Task<PartnerDTO> GetPartner(string id)
        {
            // Every public operation follows the same pattern. A Tracer is opened with the
            // arguments, the call is delegated to _ftxBaseImpl, and any exception is turned into a
            // service fault.
            using (new Tracer($"FtxBaseService.GetPartner(id[{id}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetPartner(id);
                }
                catch (Exception ex)
                {
                    // Every failure from the business layer leaves the service as the fault built
                    // by StandardFaultException. The Tracer is disposed after the throw because of
                    // the using block.
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Sucht nach eventuell vorhandenen DataContracts.PartnerDTO mit der übergebenen PartnerId. Sollte kein PartnerDTO mit der übergebenen PartnerId gefunden werden, werden die Exception und die Fehlermeldung unterdrückt
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="id">Eindeutige Id des Partners</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<PartnerDTO> FindPartner(string id)
        {
            using (new Tracer($"FtxBaseService.FindPartner(id[{id}])"))
            {
                try
                {
                    // The Find variants pass straight through to the business layer. Whether a
                    // missing partner yields null or an error is decided there, not here.
                    return await _ftxBaseImpl.FindPartner(id);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Returns true if we need to use an Ftx client that is capable to do client authentication for secure hosts</summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="partnerId">Id of the partner.</param>
        /// <param name="type">Type of the contract.</param>
        /// <param name="auth">Authorization mode. Passive only for HTTP</param>
        public async Task<bool> NeedsSecureClient(string partnerId, ContractTypeDTO type, AuthModeDTO auth)
        {
            // Unlike the other operations, this call has no Tracer and no fault conversion, so
            // exceptions from the business layer reach the caller unwrapped.
            return await _ftxBaseImpl.NeedsSecureClient(partnerId, type, auth);
        }

        /// <summary>Returns true if we need to deal with that 'partener-technics' locally, that means that we need to perfrom
        /// protocol related actions in this service and not in the calling activity
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="partnerId">Id of the partner.</param>
        /// <param name="type">Type of the contract.</param>
        /// <param name="auth">Authorization mode. Passive only for HTTP</param>
        public async Task<bool> NeedsLocalFtx(string partnerId, ContractTypeDTO type, AuthModeDTO auth)
        {
            // This call also has no Tracer and no fault conversion, so exceptions pass through
            // unwrapped.
            return await _ftxBaseImpl.NeedsLocalFtx(partnerId, type, auth);
        }

        /// <summary>The get proxy by id.</summary>
        /// <param name="proxyId">The proxy id.</param>
        /// <returns>The <see cref="Task" />.</returns>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ProxyDTO> GetProxyById(Guid proxyId)
        {
            using (new Tracer($"FtxBaseService.GetProxyById(proxyId[{proxyId}]"))
            {
                try
                {
                    return await _ftxBaseImpl.GetProxyById(proxyId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The find proxy by id.
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="proxyId">Kennung der Partnerverbindung</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ProxyDTO> FindProxyById(Guid proxyId)
        {
            using (new Tracer($"FtxBaseService.FindProxyById(proxyId[{proxyId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.FindProxyById(proxyId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The exists proxy with id.</summary>
        /// <param name="proxyId">The proxy id.</param>
        /// <returns>The <see cref="Task" />.</returns>
        public async Task<bool> ExistsProxyWithId(Guid proxyId)
        {
            using (new Tracer($"FtxBaseService.ExistsProxyWithId(proxyId[{proxyId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.ExistsProxyWithId(proxyId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The get proxy by name.</summary>
        /// <param name="name">The name.</param>
        /// <returns>The <see cref="Task" />.</returns>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ProxyDTO> GetProxyByName(string name)
        {
            using (new Tracer($"FtxBaseService.GetProxyByName(name[{name}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetProxyByName(name);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The find proxy by name.</summary>
        /// <param name="name">The name.</param>
        /// <returns>The <see cref="Task" />.</returns>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ProxyDTO> FindProxyByName(string name)
        {
            using (new Tracer($"FtxBaseService.FindProxyByName(name[{name}])"))
            {
                try
                {
                    return await _ftxBaseImpl.FindProxyByName(name);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The get contract by id.</summary>
        /// <param name="contractId">The contract id.</param>
        /// <returns>The <see cref="Task" />.</returns>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ContractDetailDTO> GetContractById(Guid contractId)
        {
            using (new Tracer($"FtxBaseService.GetContractById(contractId[{contractId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetContractById(contractId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Sucht nach eventuell vorhandenen DataContracts.ContractDetailDTO mit der übergebenen ContractId. Sollte kein ContractDetailDTO mit der übergebenen ContractId gefunden werden, werden die Exception und die Fehlermeldung unterdrückt
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="contractId">Id des ausgehenden Auftrages</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ContractDetailDTO> FindContractById(Guid contractId)
        {
            using (new Tracer($"FtxBaseService.FindContractById(contractId[{contractId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.FindContractById(contractId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The exists contract with id.</summary>
        /// <param name="contractId">The contract id.</param>
        /// <returns>The <see cref="Task" />.</returns>
        public async Task<bool> ExistsContractWithId(Guid contractId)
        {
            using (new Tracer($"FtxBaseService.ExistsContractWithId(contractId[{contractId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.ExistsContractWithId(contractId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Sucht nach eventuell vorhandenen DataContracts.ContractDetailDTO mit der übergebenen ContractNo. Sollte kein ContractDetailDTO mit der übergebenen ContractNo gefunden werden, werden die Exception und die Fehlermeldung unterdrückt.
        /// Die Kombination aus ContractNo, UserId und Bic auf ein Contract sind mit UNIQUE geprüft. Somit ist Kombination nur ein DataContracts.ContractDetailDTO möglich
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="contractNo">Integration-Auftragsnummer </param>
        /// <param name="userId">Kennung des herausgebenden Partners (EBICS-UserId) </param>
        /// <param name="bic">Kennung des empfangenden Partners (EBICS-HostID)</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ContractDetailDTO> FindContractByNo(string contractNo, string userId, string bic)
        {
            using (new Tracer($"FtxBaseService.FindContractByNo(contractNo[{contractNo}], userId[{userId}], bic[{bic}])"))
            {
                try
                {
                    // The contract number, user id and bic together identify at most one contract,
                    // so this returns a single contract rather than a list.
                    return await _ftxBaseImpl.FindContractByNo(contractNo, userId, bic);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Returns all metadata pages of a certain contract id.</summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="contractId">Contract id</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ListResult<MetaDataPageDTO>> GetMetaData(Guid contractId)
        {
            using (new Tracer($"FtxBaseService.GetMetaData(contractId[{contractId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetMetaData(contractId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Returns all ftx sessions
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ListResult<SessionDTO>> GetSessions()
        {
            using (new Tracer("FtxBaseService.GetSessions"))
            {
                try
                {
                    return await _ftxBaseImpl.GetSessions();
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Returns all ftx sessions that belong to a certain contract
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="contractId">The ftx contract id</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ListResult<SessionDTO>> GetSessionsByContract(Guid contractId)
        {
            using (new Tracer($"FtxBaseService.GetSessionsByContract(contractId[{contractId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetSessionsByContract(contractId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Creates a new file, stores the first fraction and returns the genuine fileId</summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="contractId">The ftx contract id</param>
        /// <param name="parentId">The parents id, normaly the meta data page it is a child of</param>
        /// <param name="origName">The file's original file name</param>
        /// <param name="origPath">The file's original path</param>
        /// <param name="origNameShort">The short name of the original file</param>
        /// <param name="origPathShort">The short path of the original file</param>
        /// <param name="format">The file format</param>
        /// <param name="secure">True if the file needs to be encrypted</param>
        /// <param name="data">The file content</param>
        /// <param name="dataLen">The length of the file content that actually is used</param>
        public async Task<Guid> StartUploadFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format, bool secure, byte[] data, int dataLen)
        {
            // The trace text leaves out the content and the short and long paths. Only the
            // identifiers, the name, the format and the secure flag are logged.
            using (new Tracer($"FtxBaseService.StartUploadFile(contractId[{contractId}], parentId[{parentId}], origName[{origName}], format[{format}], secure[{secure}])"))
            {
                try
                {
                    // dataLen, not data.Length, tells how much of the buffer is used, so the
                    // buffer may be larger than the chunk. The returned file id is what
                    // ContinueUploadFile expects.
                    return await _ftxBaseImpl.StartUploadFile(contractId, parentId, origName, origPath, origNameShort, origPathShort, format, secure, data, dataLen);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Appends the next fraction of a file</summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="fileId">File id created by previous invocation of StartUploadFile</param>
        /// <param name="data">The file content</param>
        /// <param name="dataLen">The length of the file content that actually is used</param>
        public async Task ContinueUploadFile(Guid fileId, byte[] data, int dataLen)
        {
            using (new Tracer($"FtxBaseService.ContinueUploadFile(fileId[{fileId}])"))
            {
                try
                {
                    // Each call appends one chunk to a file started by StartUploadFile, so the
                    // chunks must be sent in order.
                    await _ftxBaseImpl.ContinueUploadFile(fileId, data, dataLen);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Returns the fracton of the file content that is defined by the parameters
        /// <paramref name="start" /> and <paramref name="take" />
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="fileId">The id of the file to download</param>
        /// <param name="start">Index of the start of the fraction</param>
        /// <param name="take">Length of the fraction to return</param>
        public async Task<byte[]> DownloadFile(Guid fileId, int start, int take)
        {
            using (new Tracer($"FtxBaseService.DownloadFile(fileId[{fileId}], strat[{start}], take[{take}])"))
            {
                try
                {
                    // start and take select the byte range of the stored file. A caller reads the
                    // whole file by calling repeatedly with start advanced by the length returned.
                    return await _ftxBaseImpl.DownloadFile(fileId, start, take);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Deletes a file that is on the ftx service.
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="fileId">The id of the file to delete</param>
        public async Task DeleteFile(Guid fileId)
        {
            using (new Tracer($"FtxBaseService.DeleteFile(fileId[{fileId}])"))
            {
                try
                {
                    await _ftxBaseImpl.DeleteFile(fileId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Returns more information about a certain file</summary>
        /// <param name="fileId">The id of the file to return information of</param>
        /// <returns>File information</returns>
        public async Task<FileInfoDTO> GetFileInfo(Guid fileId)
        {
            using (new Tracer($"FtxBaseService.GetFileInfo(fileId[{fileId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetFileInfo(fileId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>The find file info.</summary>
        /// <param name="fileId">The file id.</param>
        /// <returns>The <see cref="Task" />.</returns>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<FileInfoDTO> FindFileInfo(Guid fileId)
        {
            using (new Tracer($"FtxBaseService.FindFileInfo(fileId[{fileId}])"))
            {
                try
                {
                    return await _ftxBaseImpl.FindFileInfo(fileId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Stores a reference between a parent id and a file, so that the file can be found by using the parent id
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="parent">The parent id</param>
        /// <param name="fileId">The id of the file</param>
        /// <param name="tag">A tag to identify the reference</param>
        public async Task AttachFile(Guid parent, Guid fileId, string tag)
        {
            using (new Tracer($"FtxBaseService.AttachFile(parent[{parent}], fileId[{fileId}], tag[{tag}])"))
            {
                try
                {
                    await _ftxBaseImpl.AttachFile(parent, fileId, tag);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>
        /// Removes a reference between a parent id and a file
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="parent">The parent id</param>
        /// <param name="fileId">The id of the file</param>
        public async Task DetachFile(Guid parent, Guid fileId)
        {
            using (new Tracer($"FtxBaseService.DetachFile(parent[{parent}], fileId[{fileId}])"))
            {
                try
                {
                    await _ftxBaseImpl.DetachFile(parent, fileId);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Finds the files that are linked to an assocition or event, ...
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="parent">The parent id</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ListResult<FileInfoDTO>> GetAttachedFiles(Guid parent)
        {
            using (new Tracer($"FtxBaseService.GetAttachedFiles(parent[{parent}]"))
            {
                try
                {
                    return await _ftxBaseImpl.GetAttachedFiles(parent);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>Finds the files that are linked to an assocition or event, ...
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="parent">The parent id</param>
        /// <param name="tag">The tag for the attached files</param>
        /// <exception cref="FaultException&lt;ExceptionDTO&gt;">The ServiceDaten schweigend verwerfen</exception>
        public async Task<ListResult<FileInfoDTO>> GetAttachedFilesByTag(Guid parent, string tag)
        {
            using (new Tracer($"FtxBaseService.GetAttachedFilesByTag(parent[{parent}], tag[{tag}])"))
            {
                try
                {
                    return await _ftxBaseImpl.GetAttachedFilesByTag(parent, tag);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>
        /// Attaches several files
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="parent">The parent's Id</param>
        /// <param name="fileIds">The file ids the attachments shall be established for</param>
        /// <param name="tag">The tag to mark the attchments, ...</param>
        public async Task AttachFiles(Guid parent, IEnumerable<Guid> fileIds, string tag)
        {
            // The file ids are not written to the trace, since the list can be long. Only the
            // parent and the tag are logged.
            using (new Tracer($"FtxBaseService.AttachFiles(parent[{parent}], tag[{tag}])"))
            {
                try
                {
                    // The sequence is passed on without being enumerated here, so it is enumerated
                    // in the business layer.
                    await _ftxBaseImpl.AttachFiles(parent, fileIds, tag);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>
        /// Deletes orphan files
        /// </summary>
        /// <returns>
        /// The <see cref="Task" />.
        /// </returns>
        /// <param name="dueDate">The due date</param>
        /// <param name="deleteOrphanFiles">True: Delete all files</param>
        public async Task Reorganize(DateTime dueDate, bool deleteOrphanFiles)
        {
            using (new Tracer($"FtxBaseService.Reorganize(dueDate[{dueDate}], deleteOrphanFiles[{deleteOrphanFiles}])"))
            {
                try
                {
                    // dueDate and deleteOrphanFiles are passed on unchanged. With
                    // deleteOrphanFiles set, every file is meant to be removed.
                    await _ftxBaseImpl.Reorganize(dueDate, deleteOrphanFiles);
                }
                catch (Exception ex)
                {
                    throw StandardFaultException(ex);
                }
            }
        }

        /// <summary>
        /// Walks the tree recursively, depth first. Files in the subdirectories are handled before
        /// the parent is checked for emptiness, so branches that have been emptied are removed from
        /// the bottom up.
        /// </summary>
        private void ReorganizeFiles(string path, DateTime dueDate, bool deleteOrphanFiles)
        {
            using (new Tracer($"FtxBaseService.ReorganizeFiles(path[{path}])"))
            {
                foreach (var filePath in Directory.EnumerateFiles(path))
                {
                    // With deleteOrphanFiles set, every file is deleted whatever its age, and
                    // dueDate is ignored.
                    if (deleteOrphanFiles)
                    {
                        File.Delete(filePath);
                    }
                    else if (File.GetLastWriteTime(filePath) < dueDate)
                    {
                        File.Delete(filePath);
                    }
                }
                foreach (var directoryPath in Directory.EnumerateDirectories(path))
                {
                    ReorganizeFiles(directoryPath, dueDate, deleteOrphanFiles);
                }
                // delete directory if it is empty
                if (!Directory.EnumerateFileSystemEntries(path).Any())
                {
                    Directory.Delete(path);
                }
            }
        }

        #endregion

        #endregion

        /// <summary>The load token.</summary>
        /// <param name="serviceContext">The service context.</param>
        /// <param name="token">The token.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The <see cref="UserTokenDTO" />.</returns>
        /// <exception cref="Exception"></exception>
        protected static UserTokenDTO LoadToken(ServiceContext serviceContext, string token, string culture)
        {
            using (new Tracer("FtxBaseService.LoadToken"))
            {
                UserTokenDTO result;
                // The SystemTokenService client is disposed right after the call, so each token
                // load opens and closes its own client.
                using (var client = serviceContext.SystemTokenService)
                {
                    // Authenticate is awaited synchronously so the token is known before this
                    // static method returns. A null result means the token was not accepted, and
                    // it becomes an exception rather than a null token.
                    result = client.Methods.Authenticate(token).AsyncWait();
                }
                if (result == null)
                {
                    throw new Exception("The provided credentials are invalid.");
                }
                // The culture comes from the caller's argument, not from the token service, so
                // every loaded token carries the culture of the current request.
                result.Culture = culture;
                // Sets the thread principal from the authenticated token, with the name built as
                // UserId "@" LoginDomainId. A UserId of 42 in domain 7 gives "42@7". Code that
                // reads Thread.CurrentPrincipal later on the same thread sees this identity.
                Thread.CurrentPrincipal =
                    new GenericPrincipal(new GenericIdentity(result.UserId + "@" + result.LoginDomainId, "Custom"),
                                         new[] { "CustomUser" });
                return result;
            }
        }

        /// <summary>Gets the connect string.</summary>
        /// <value>The connect string.</value>
        protected string ConnectString
        {
            get
            {
                using (new Tracer("FtxBaseService.ConnectString"))
                {
                    // The order of precedence is an explicit dbConnect from Init, then the
                    // configuration when no SystemAccessServiceUrl is set, then the login domain,
                    // and finally the configuration as a fallback.
                    if (!string.IsNullOrWhiteSpace(dbConnect))
                    {
                        return dbConnect;
                    }
                    // With no SystemAccessServiceUrl setting, the service runs against the
                    // configured FtxDbContext connection string, and the login domain is never
                    // consulted.
                    if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["SystemAccessServiceUrl"]))
                    {
                        return ConfigurationManager.ConnectionStrings["FtxDbContext"].ConnectionString;
                    }
                    try
                    {
                        // The login domain value itself is returned as the connect string.
                        // Whatever reading it throws is logged and answered with the configured
                        // connection string.
                        return ServiceContext.LoginDomain;
                    }
                    catch (Exception ex)
                    {
                        // ServiceContext or its Logger may be null here, because this getter also
                        // runs from the constructor through InitImpl.
                        if (ServiceContext != null && ServiceContext.Logger != null)
                        {
                            ServiceContext.Logger.Exception(ex);
                        }
                        return ConfigurationManager.ConnectionStrings["FtxDbContext"].ConnectionString;
                    }
                }
            }
        }

        /// <summary>The create ftx db context.</summary>
        /// <param name="serviceContext">The service context.</param>
        /// <returns>The <see cref="FtxDbContext" />.</returns>
        protected FtxDbContext CreateFtxDbContext(ServiceContext serviceContext)
        {
            // The connect string is resolved before the Tracer starts, so a failure in
            // ConnectString is not traced under this method's name.
            var s = ConnectString;
            var t = serviceContext.UserToken;
            // Copies the identity fields from the current token. UserToken must not be null here,
            // which Init guarantees once it has run.
            var ui = new UserInfoContent
                     {
                         UserId = serviceContext.UserToken.UserId,
                         Culture = serviceContext.UserToken.Culture,
                         LoginDomainId = serviceContext.UserToken.LoginDomainId,
                         DeviceIsTrusted = serviceContext.UserToken.DeviceIsTrusted,
                         CommunityId = serviceContext.UserToken.CommunityId,
                         MandatorId = serviceContext.UserToken.CurrentMandatorId,
                     };
            using (new Tracer($"FtxBaseService.CreateFtxDbContext({t.LoginDomainId})"))
            {
                // The caller owns the returned context and must dispose it. The Tracer only covers
                // its construction.
                return new FtxDbContext(s, ui, serviceContext.Logger);
            }
        }

        /// <summary>The create ftx db context.</summary>
        /// <param name="dbConnect">The db connect.</param>
        /// <param name="ui">The ui.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>The <see cref="FtxDbContext" />.</returns>
        protected FtxDbContext CreateFtxDbContext(string dbConnect, UserInfoContent ui, ILogger logger)
        {
            using (new Tracer($"FtxBaseService.CreateFtxDbContext({ui.LoginDomainId})"))
            {
                // Unlike the other overload, this one takes the connection and user info as given
                // and does not read ServiceContext or ConnectString.
                return new FtxDbContext(dbConnect, ui, logger);
            }
        }
    }
}
