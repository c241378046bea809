/*
 * Wraps a versioned UBS OFX protocol object in the batch job lifecycle. SetData maps the language
 * code to a three-letter locale and builds that object. Login, logout, the login check and item
 * execution then all pass through to it. The protocol field stays null until SetData runs, so
 * every member that passes a call through depends on SetData being called first. ExecLogin saves a
 * fixed set of sessions when the bank asks to continue, and ExecuteBatchLogItem stores the item as
 * running before the bank call and again after its state is updated from the result.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx
{
    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts;

    public class UbsOfxJob : JobBase
    {
        /// <summary>
        /// Assigned in SetData rather than in the constructor because the protocol object needs the
        /// logger, service and locale that only arrive there; it is null before that call.
        /// </summary>
        private IUbsOfx _ubsOfx;
        private readonly UbsOfxContractDTO _contract;

        /// <summary>
        /// Initializes a new instance of the <see cref="UbsOfxJob"/> class.
        /// </summary>
        /// <param name="specificPlatform">
        /// The specific Platform.
        /// </param>
        /// <param name="c">
        /// The ubs Contract Dto.
        /// </param>
        public UbsOfxJob(IHelperManager specificPlatform, UbsOfxContractDTO c) : base(specificPlatform)
        {
            this._contract = c;
        }

        public override async Task SetData(IFtxIntraService ftxIntraService,
                        IFtxLogManager ftxLogger,
            BatchLogDTO batchLog,
            BatchLogItemDTO batchLogItem,
            ContractDetailDTO contractDetailDto,
            string languageCode,
            LogType logType)
        {
          

            var locale = String.Empty;
            // Only the first character is tested and the match is case-sensitive, so "fr-CH" gives
            // "FRA" while "FR" or "de" fall through to "GER"; an empty code throws on Substring.
            switch (languageCode.Substring(0, 1))
            {
                case "f":
                    locale = "FRA";
                    break;
                case "e":
                    locale = "ENG";
                    break;
                case "i":
                    locale = "ITA";
                    break;
                default:
                    locale = "GER";
                    break;
            }
            // The mapped locale, not the raw language code, goes to the base and to the protocol
            // object, so both see the same value.
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, locale, logType);
            // Built after the base call, from the job's properties as they stand then and from the
            // software code and version read from the item parameters.
            this._ubsOfx = new Version211.UbsOfx(
                this.FtxIntraService,
                this.SpecificPlatform,
                this.FtxLogger,
                this.LogType,
                this.ContractDetailDto,
                locale,
                this.GetSwCode(),
                this.GetSwVersion());
        }

        public override ExecStateDTO UserInteractionRequired
        {
            get
            {
                // The run starts attended (the card reader's response is asked for); Failed here
                // would end the batch after its start, as the Worker reads it as a failed login.
                return ExecStateDTO.RunAttended;
            }
        }

        internal override string GetSwCode()
        {
            // Reads the "value" attribute of the "ubsofxswcode" entry in the item's parameter XML,
            // passing the constant as the default; GetSwVersion does the same for
            // "ubsofxswversion".
            return Sellaza.Epayment.Ftx.CommModule.Common.Util.XmlUtil.GetAttributeValue(
              BatchLogItemDto.Parameter,
              "ubsofxswcode",
            "value",
              UbsOfxConstants.SW_CODE_DEFAULT_VALUE);
        }

        internal override string GetSwVersion()
        {
            return Sellaza.Epayment.Ftx.CommModule.Common.Util.XmlUtil.GetAttributeValue(
              BatchLogItemDto.Parameter,
              "ubsofxswversion",
              "value",
              UbsOfxConstants.SW_VERSION_DEFAULT_VALUE);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            await this.FtxLogger.InfoTask(this.LogType, "Entered UbsOfxJob.ExecLogin: BatchLogDTO.Id = \"{0}\" BatchLogItemDTO.Id = \"{1}\" ContractDetailDto.Number = \"{2}\"",
                  this.BatchLogDto.Id, item.Id, this.ContractDetailDto.Number);

            // The job keeps the item being logged in so that its other members work on that same
            // item.
            this.BatchLogItemDto = item;
            ExeResult res = await this._ubsOfx.LoginTask(this.BatchLogDto, item);
            // Sessions are saved only when the login result asks to continue, with an empty log
            // guid; any other status is returned unchanged.
            if (res.Status == ExeStatus.IspContinue)
            {
                await this.SaveUbsOfxSessions(string.Empty);
            }

            await this.FtxLogger.InfoTask(this.LogType, "Exit UbsOfxJob.ExecLogin:  Status = \"{0}\" {1}", res.Status,res.Result);
            return res;
        }

        /// <summary>
        /// Determines whether is login required task.
        /// </summary>
        /// <returns>
        /// True if a login is required.
        /// </returns>
        public override async Task<bool> IsLoginRequiredTask()
        {
            return await this._ubsOfx.IsLoginRequiredTask();
        }

        public override async Task ExecLogout()
        {
            await this._ubsOfx.LogOutTask();
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // A fatal entry is logged before the throw so that the null item is recorded even if
            // the caller catches the exception.
            if (item == null)
            {

                await this.FtxLogger.FatalTask(this.LogType, "ArgumentNullException in UbsOfxJob.ExecuteBatchLogItem: BatchLogItemDTO is NULL!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }
            // A new GUID on each call gives every execution its own request id.
            string requestId = Guid.NewGuid().ToString();
            await this.FtxLogger.InfoTask(this.LogType, "Entered UbsOfxJob.ExecuteBatchLogItem:  BatchLogDTO.Id = \"{0}\" BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\"",
                this.BatchLogDto.Id, item.Id, item.Type);

            this.BatchLogItemDto = item;
            this.BatchLogItemDto.StartedAt = DateTime.Now;
            this.BatchLogItemDto.State = ItemExecStateDTO.Running;

            // Stored as running, with its start time, before the bank call, so the saved state
            // shows the item in progress while the call runs.
            await this.FtxIntraService.SaveBatchLogItem(this.BatchLogItemDto);

            ExeResult res = await this._ubsOfx.ExecuteTask(requestId, this.BatchLogItemDto);
            // The result is mapped onto the item first, and SaveTask then stores that final state.
            this.UpdateState(item, res);

            await this.SaveTask(item, this.LogType);

            await this.FtxLogger.InfoTask(this.LogType, "Exit UbsOfxJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{0}\" BatchLogItemDTO.DetailInfo = \"{1}\"",
                item.State, item.DetailInfo);
        }

        private async Task SaveUbsOfxSessions(string logGuid)
        {
            // Save the Webbanking session contract.
            var ids = new List<int>
                {
                   100,
                   200,
                   201,
                   218,
                   130
                };
            // Passes the fixed list of five session ids, together with the caller's log guid, to
            // the base SaveSessions.
            await this.SaveSessions(ids, logGuid, this.LogType);
        }
    }
}
