using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// The business layer behind FtxAdminService: the lists, proxies and contracts, and the set-up
    /// of a contract through its metadata pages. An activity or an initialisation is a batch
    /// (state New) for the contract that the communication module executes.
    /// </summary>
    public class FtxAdminImpl : FtxCommImpl
    {
        public FtxAdminImpl(IFtzalviRiaFactory factory)
            : base(factory)
        {
        }

        #region Lists and proxies

        public async Task<ListResult<ProtocolDTO>> GetProtocolList()
        {
            return List(Read(ep => ep.GetProtocols()));
        }

        public async Task<ListResult<AuthenticationMethodDTO>> GetAuthenticationMethodList()
        {
            return List(Read(ep => ep.GetAuthenticationMethods()));
        }

        public async Task<ListResult<PartnerDTO>> GetPartnerList()
        {
            return List(Read(ep => ep.GetPartners()));
        }

        public async Task<ListResult<ProxyDTO>> GetProxyList(string sort, int skip, int take)
        {
            return Page(Read(ep => ep.GetProxies()), sort, skip, take);
        }

        public async Task DeleteProxy(Guid proxyId)
        {
            await GetProxyById(proxyId);
            await DeleteProxyIfExists(proxyId);
        }

        public async Task DeleteProxyIfExists(Guid proxyId)
        {
            Write(ep => ep.DeleteProxy(proxyId));
        }

        /// <summary>Inserts or updates the proxy; a new one (empty id) gets its id here.</summary>
        public async Task SaveProxy(ProxyDTO proxy)
        {
            proxy.Id = proxy.Id == Guid.Empty ? Guid.NewGuid() : proxy.Id;
            Write(ep => ep.SaveProxy(proxy));
        }

        #endregion

        #region Contracts

        public async Task<ListResult<ContractDTO>> GetContractList(string sort, int skip, int take)
        {
            return Page(Read(ep => ep.GetContracts()).Cast<ContractDTO>(), sort, skip, take);
        }

        public async Task DeleteContract(Guid contractId)
        {
            await GetContractById(contractId);
            await DeleteContractIfExists(contractId);
        }

        public async Task DeleteContractIfExists(Guid contractId)
        {
            Write(ep => ep.DeleteContract(contractId));
        }

        /// <summary>
        /// Stores the contract (a new one, with empty id, gets its id here). Another contract with
        /// the same number at the same bank is a double: it is replaced when overwriteDoubles is
        /// set, otherwise the contract is not stored.
        /// </summary>
        /// <returns>The stored contract's initialisation state.</returns>
        public async Task<InitStateDTO> SaveContract(ContractDetailDTO contract, bool overwriteDoubles)
        {
            contract.Id = contract.Id == Guid.Empty ? Guid.NewGuid() : contract.Id;
            using (var ep = Factory.GetEntityProvider())
            {
                var doubles = ep.GetContracts().Where(c => c.Id != contract.Id && c.Number == contract.Number && c.BankId == contract.BankId).ToList();
                if (doubles.Any() && !overwriteDoubles)
                {
                    throw new InvalidOperationException(string.Format("The bank {0} already has a contract with the number {1}.", contract.BankId, contract.Number));
                }
                foreach (var d in doubles)
                {
                    ep.DeleteContract(d.Id);
                }
                var part = ep.FindProtocolPart(contract.Id) ?? ContractParts.Create(contract);
                part.Contract = contract;
                ep.SaveContract(contract, part);
                return contract.InitState;
            }
        }

        /// <summary>Stores the contract with its set-up pages, whose values go into its protocol part.</summary>
        public async Task<InitStateDTO> SaveContractExt(ContractDetailDTO contract, List<MetaDataPageDTO> metaData, bool overwriteDoubles)
        {
            var state = await SaveContract(contract, overwriteDoubles);
            using (var ep = Factory.GetEntityProvider())
            {
                var part = ep.FindProtocolPart(contract.Id);
                ContractParts.Apply(metaData, part);
                part.Contract = contract;
                ep.SaveContract(contract, part);
                ep.SaveMetaData(contract.Id, metaData);
            }
            return state;
        }

        /// <summary>A new, not yet stored contract for the partner's protocol and authentication mode.</summary>
        public async Task<ContractDetailDTO> CreateContract(string partnerId, ContractTypeDTO type, AuthModeDTO mode)
        {
            var partner = await GetPartner(partnerId);
            var protocol = GetPartnerProtocol(partnerId, type, mode);
            return new ContractDetailDTO
            {
                Id = Guid.NewGuid(),
                Type = type,
                AuthMethod = Read(ep => ep.GetAuthenticationMethods()).First(a => a.Type == mode),
                InitState = InitStateDTO.Unknown,
                BankId = partner.Id,
                BankName = partner.Name,
                BankOrt = partner.City,
                LastConnection = DateTime.MinValue,
                NeedsTrustedClient = protocol.NeedsSecureClient,
                NeedsLocalFtx = protocol.NeedsLocalFtx,
                Sessions = new List<SessionDTO>(),
            };
        }

        #endregion

        #region Set-up pages

        /// <summary>The contract's set-up pages (those stored, else the page of its protocol part), at the first.</summary>
        public async Task<EditMetaDataPageDTO> GetFirstMetaDataPage(ContractDetailDTO contract)
        {
            var pages = Read(ep => ep.GetMetaData(contract.Id));
            if (pages.Count == 0)
            {
                var part = Read(ep => ep.FindProtocolPart(contract.Id)) ?? ContractParts.Create(contract);
                pages.Add(ContractParts.Page(part));
            }
            return new EditMetaDataPageDTO { Contract = contract, MetaData = pages, CurrentPage = pages[0] };
        }

        /// <summary>
        /// Takes the current page into the pages and moves on to the next one (none after the
        /// last); a required value left empty keeps the page, marked with its error.
        /// </summary>
        public async Task<EditMetaDataPageDTO> GetNextMetaDataPage(EditMetaDataPageDTO data)
        {
            var page = data.CurrentPage;
            page.HasValidationErrors = false;
            foreach (var item in page.Items.OfType<MetaDataStringDTO>())
            {
                item.ValidationError = !item.IsOptional && string.IsNullOrEmpty(item.Data) ? "A value is required." : null;
                page.HasValidationErrors |= item.ValidationError != null;
            }
            if (page.HasValidationErrors)
            {
                return data;
            }
            var index = data.MetaData.FindIndex(p => p.PageName == page.PageName);
            if (index >= 0)
            {
                data.MetaData[index] = page;
            }
            data.CurrentPage = index >= 0 && index + 1 < data.MetaData.Count ? data.MetaData[index + 1] : null;
            return data;
        }

        /// <summary>Starts the activity (the session its short name names, else the initialisation) as a batch for the stored contract.</summary>
        public async Task<EditMetaDataPageDTO> DoActivity(EditMetaDataPageDTO data, MetaDataActivityDTO act)
        {
            await StartActivity(data.Contract.Id, act);
            if (data.CurrentPage != null)
            {
                data.CurrentPage.Items.RemoveAll(i => i.PropertyName == act.PropertyName);
                data.CurrentPage.Items.Add(act);
            }
            return data;
        }

        /// <summary>Starts the contract's initialisation with its bank: a batch with one XInit item.</summary>
        public async Task<InitContractDTO> StartInitContract(Guid contractId)
        {
            var contract = await GetContractById(contractId);
            var act = new MetaDataActivityDTO { PropertyName = "XInit", Label = "Initialisation", ShortName = SessionTypeDTO.XInit.ToString(), DependsOn = new List<string>() };
            var batchId = await StartActivity(contractId, act);
            return new InitContractDTO
            {
                Contract = contract,
                MetaPage = new MetaDataPageDTO { PageName = "InitContract", Title = contract.BankName, Items = new List<MetaDataBaseDTO> { act } },
                LogId = batchId,
                CurrentProcess = new InitContractDTO.ProcessDescription { Title = act.Label, Description = "Waits for the communication module." },
            };
        }

        /// <summary>
        /// Reports how the contract's latest batch went (a done one makes the contract initialised,
        /// a failed one failed) on the page's activities; a given activity is started first.
        /// </summary>
        public async Task<InitContractDTO> ContinueInitContract(Guid contractId, MetaDataPageDTO metaPage, MetaDataChoiceDTO buttons, MetaDataActivityDTO act)
        {
            var contract = await GetContractById(contractId);
            if (act != null)
            {
                await StartActivity(contractId, act);
            }
            var batchLog = Read(ep => ep.GetBatchLogs()).Where(b => b.ContractId == contractId).OrderBy(b => b.CreatedAt).LastOrDefault();
            if (batchLog != null && (batchLog.State == ExecStateDTO.Done || batchLog.State == ExecStateDTO.Failed))
            {
                contract.InitState = batchLog.State == ExecStateDTO.Done ? InitStateDTO.Ok : InitStateDTO.Failed;
                await SaveContract(contract, true);
            }
            metaPage = metaPage ?? new MetaDataPageDTO { PageName = "InitContract", Title = contract.BankName, Items = new List<MetaDataBaseDTO>() };
            foreach (var activity in metaPage.Items.OfType<MetaDataActivityDTO>().Where(a => batchLog != null))
            {
                activity.State = batchLog.State == ExecStateDTO.Done || batchLog.State == ExecStateDTO.Failed ? batchLog.State : ExecStateDTO.RunUnattended;
            }
            return new InitContractDTO
            {
                Contract = contract,
                MetaPage = metaPage,
                Buttons = buttons,
                LogId = batchLog == null ? Guid.Empty : batchLog.Id,
                LastResult = batchLog == null ? null : new InitContractDTO.ProcessDescription { Title = batchLog.State.ToString(), Description = contract.InitState.ToString() },
            };
        }

        private async Task<Guid> StartActivity(Guid contractId, MetaDataActivityDTO act)
        {
            SessionTypeDTO type;
            if (!Enum.TryParse(act.ShortName, out type))
            {
                type = SessionTypeDTO.XInit;
            }
            var batchId = await ExecuteBatch(contractId, null, false, new List<BatchLogItemDTO> { new BatchLogItemDTO { Type = type } });
            act.State = ExecStateDTO.RunUnattended;
            act.LastExecution = DateTime.Now;
            act.ResultMsg = batchId.ToString();
            return batchId;
        }

        #endregion
    }
}
