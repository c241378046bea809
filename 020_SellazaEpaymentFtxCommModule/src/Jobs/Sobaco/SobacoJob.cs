/*
 * Runs one bank protocol as a batch job by handing each step to a Sobaco helper. SetData turns the
 * language code into a two-letter code and lets the base class store the job context. It then
 * builds connection parameters from the bank id and a local config file, and creates the helper.
 * Login, the login check, logout and item execution all go through that helper, so SetData must
 * finish before any of them is called. ExecuteBatchLogItem marks the item as running, runs it,
 * updates its state from the result and saves it. It logs entry and exit under one shared guid.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco
{
    public class SobacoJob : JobBase
    {
        /// <summary>
        /// Set once in the constructor and passed to every login call.
        /// </summary>
        readonly SobacoContractDTO _contract;
        SobacoParams _sobacoParams;
        /// <summary>
        /// Stays null until SetData builds it from the parameters and the contract detail.
        /// </summary>
        Sobaco _sobaco;

        public SobacoJob(IHelperManager specificPlatform, SobacoContractDTO c)
            : base(specificPlatform)
        {
            _contract = c;
        }

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem,
                                     ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {

            string localLanguageCode;

            // Only the first character counts, so "en-US" gives "en", and any other letter,
            // including "d", gives "de". An empty languageCode makes Substring throw
            // ArgumentOutOfRangeException.
            switch (languageCode.Substring(0,1))
            {
                case "f":
                    localLanguageCode = "fr"; break;
                case "e":
                    localLanguageCode = "en"; break;
                case "i":
                    localLanguageCode = "it"; break;
                default:
                    localLanguageCode = "de"; break;
            }

            // The base class and the parameters both get the normalized code, not the caller's
            // value.
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, localLanguageCode, logType).ConfigureAwait(continueOnCapturedContext: false);

            _sobacoParams = await GetSobacoParams(localLanguageCode, contractDetailDto.BankId).ConfigureAwait(continueOnCapturedContext: false);

            // The parameters must exist before this call, because the helper is built from them.
            _sobaco = new Sobaco(this.SpecificPlatform, this.FtxLogger, this.LogType, this.FtxIntraService, _sobacoParams,contractDetailDto);
            
        }

        public override ExecStateDTO UserInteractionRequired
        {
            // The job always reports that it must run attended.
            get { return ExecStateDTO.RunAttended; }
        }

        internal override string GetSwCode()
        {
            return "NOVA";
        }
        internal override string GetSwVersion()
        {
            return "3.0.0.0";
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // Stores the item first, so base state points at it while the helper logs in with
            // BatchLogDto from SetData.
            BatchLogItemDto = item;
            return await _sobaco.LoginTask(_contract, BatchLogDto).ConfigureAwait(continueOnCapturedContext: false);
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            return await _sobaco.IsLoginRequiredTask().ConfigureAwait(continueOnCapturedContext: false);
        }

        public override async Task ExecLogout()
        {
            await _sobaco.LogOutTask().ConfigureAwait(continueOnCapturedContext: false);
        }


        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            if (item == null)
            {
                // The fatal log is written before the throw, so a missing item leaves a trace even
                // if the caller swallows the exception.
                await FtxLogger.FatalTask(LogType,"ArgumentNullException in SobacoJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!").ConfigureAwait(continueOnCapturedContext: false);
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            // One fresh guid ties the entry log, the helper's work and the exit log together.
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType,"LogGuid = \"{0}\" Entered SobacoJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\""
                                                                        , logGuid, BatchLogDto.Id, item.Id, item.Type).ConfigureAwait(continueOnCapturedContext: false);

            BatchLogItemDto = item;
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running;

            var result = await _sobaco.ExecuteTask(logGuid, BatchLogItemDto).ConfigureAwait(continueOnCapturedContext: false);

            // The state must be updated from the result before SaveTask runs, or the saved record
            // still shows Running.
            UpdateState(item, result);

            await SaveTask(item, LogType).ConfigureAwait(continueOnCapturedContext: false);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SobacoJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"", logGuid, item.State, item.DetailInfo).ConfigureAwait(continueOnCapturedContext:false);
        }

        protected async Task<SobacoParams> GetSobacoParams(string languageCode, string bankId)
        {


            // Capturing the exception allows the awaited fatal log after the catch, and the
            // rethrow then keeps the original stack trace.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo capturedException = null;
            try
            {
                var p = new SobacoParams();

                // For any other bank id, Url keeps its default unless the config override below
                // sets it.
                switch (bankId)
                {
                    case "8252":
                        p.Url = "www.gobanking.ch";
                        break;
                    case "8348":
                        p.Url = "www.cecm.ch";
                        break;
                }
                
                // The override applies only when OverwriteParameters reads "Y" in any case, and
                // the default is "N". The current Url is passed as the fallback, so a missing Url
                // key keeps the built-in value.
                if (SpecificPlatform.ConfigManager.GetProfileValue(ContractDetailDto.BankId, "OverwriteParameters", "N", ".\\isclnt.config.txt").ToUpper() == "Y"  )
                    p.Url = SpecificPlatform.ConfigManager.GetProfileValue(ContractDetailDto.BankId, "Url", p.Url, ".\\isclnt.config.txt");

                // The proxy settings come from the WinHttpProxy section for every bank and are
                // empty when the keys are missing.
                p.HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", String.Empty, ".\\isclnt.config.txt");
                p.HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", String.Empty, ".\\isclnt.config.txt");
                p.HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", String.Empty, ".\\isclnt.config.txt");
                p.LanguageCode = languageCode;
                return p;
            }
            catch (Exception ex)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null && capturedException.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType,capturedException.SourceException, "Exception in SobacoJob.GetSobacoParams").ConfigureAwait(continueOnCapturedContext: false);
                capturedException.Throw();
            }

            return null;
        }
    }
}
