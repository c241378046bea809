/*
 * Runs one Avaloq contract's batch session by passing each step to an AvaloqTasks helper. SetData
 * must run before the other overrides, because it builds that helper. ExecLogin sends the contract
 * number and password as a login request. ExecuteBatchLogItem marks an item running, routes it by
 * its numeric type to an upload or a download, then applies the result to the item and saves it.
 * The vendor code and version are read from the current batch item's Parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Avaloq {
    public class AvaloqJob : JobBase {

        /// <summary>
        /// Supplies the login credentials and is handed to AvaloqTasks; only the two-argument
        /// constructor sets it.
        /// </summary>
        readonly AvaloqContractDTO _contract;
        AvaloqTasks _avaloqTasks;
        private List<int> _allowedSessions = new List<int> { 100, 111, 200, 201, 221 };

        public AvaloqJob(IHelperManager helperManager, AvaloqContractDTO contract) : base(helperManager) {
            this._contract = contract;
        }

        public AvaloqJob(IHelperManager specificPlatform) : base(specificPlatform) {
        }

        /// <summary>
        /// Tells callers that this job runs attended rather than unattended.
        /// </summary>
        public override ExecStateDTO UserInteractionRequired => ExecStateDTO.RunAttended;

        private string _vendorApp;
        private string _vendorVersion;

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType) {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

            // Read after the base call, from whichever BatchLogItemDto is current at this point.
            this._vendorApp = GetSwCode();
            this._vendorVersion = GetSwVersion();
            // _avaloqTasks stays null until this line, so login, logout, the login check and item
            // execution all depend on SetData having run.
            _avaloqTasks = new AvaloqTasks(ftxLogger, logType, SpecificPlatform.AvaloqManager, ftxIntraService, _contract, batchLog, SpecificPlatform, languageCode);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item) {
            var guid = Guid.NewGuid();
            guid.ToString();

            await this.FtxLogger.DebugTask(this.LogType, "Entered AvaloqJob.ExecLogin: BatchLogDTO.Id = \"{0}\" BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\"", this.BatchLogDto.Id, item.Id, item.Type);

            // Stores the item so that later reads of BatchLogItemDto, such as the software code
            // and version, use this item.
            this.BatchLogItemDto = item;

            var request = new Contracts.BankProtocols.DirectNet.Login.LoginRequest {
                UserId = this._contract.Contract.Number,
                Password = this._contract.Password,
                RequestCode = -1,
            };

            ExeResult result = await _avaloqTasks.LoginTask(request);
            
            await FtxLogger.DebugTask(this.LogType, "Exit AvaloqJob.ExecLogin: " + " {0}", result);
            return result;
        }

        public override async Task ExecLogout() {
            await _avaloqTasks.Logout();
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item) {
            // A missing item is logged as fatal before the exception is thrown, so the log shows
            // the failure even if the caller swallows it.
            if (item == null) {
                await FtxLogger.FatalTask(this.LogType, "ArgumentNullException in ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            await this.FtxLogger.DebugTask(this.LogType, "Entered ExecuteBatchLogItem: BatchLogDTO.Id = \"{0}\" BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\"", this.BatchLogDto.Id, item.Id, item.Type);

            this.BatchLogItemDto = item;
            this.BatchLogItemDto.StartedAt = DateTime.Now;
            this.BatchLogItemDto.State = ItemExecStateDTO.Running;
            ExeResult result;

            // The type is compared as an integer: 100 or 111 uploads, while 200, 201 or 221
            // downloads. Any other value, for example 150, logs a fatal message and builds an
            // IspFatalError result with ResultCode 9. That result is still applied to the item and
            // saved below.
            switch ((int)item.Type) {
                case 100:
                case 111:
                    result = await this._avaloqTasks.UploadFileTask(this.ContractDetailDto, item, this.LanguageCode);
                    break;
                case 200:
                case 201:
                case 221:
                    result = await this._avaloqTasks.DownloadFileTask(this.ContractDetailDto, item);
                    break;
                default:
                    await FtxLogger.FatalTask(this.LogType, "Not supported SessionTypeDTO!");
                    result = new ExeResult { Status = ExeStatus.IspFatalError, Result = new Result { ResultCode = 9 } };
                    break;
            }

            // The result must be applied to the item before SaveTask so that the saved record
            // carries the final state rather than Running.
            UpdateState(item, result);

            await this.SaveTask(item, this.LogType);
            await this.FtxLogger.DebugTask(this.LogType, "Exit ExecuteBatchLogItem: BatchLogItemDTO.State = \"{0}\" BatchLogItemDTO.DetailInfo = \"{1}\"", item.State, item.DetailInfo);
        }

        public override async Task<bool> IsLoginRequiredTask() {
            return await this._avaloqTasks.IsLoginRequiredTask();
        }

        /// <summary>
        /// Both software values come from the Parameter of the current BatchLogItemDto, so they
        /// change when a different item is assigned.
        /// </summary>
        internal override string GetSwCode() {
            return XmlUtil.GetAttributeValue(this.BatchLogItemDto.Parameter, "avaloqswcode", "value", "rO0ABXQABFNXT1g=");
        }

        internal override string GetSwVersion() {
            return XmlUtil.GetAttributeValue(this.BatchLogItemDto.Parameter, "avaloqswversion", "value", "3.0.0.0");
        }
    }
}
