using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;

using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;





namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEbanking
{
    /// <summary>
    /// Bank job for e-banking sessions authenticated by a software certificate; login, login check
    /// and logout are delegated to SellazaLoginCert.
    /// </summary>
    public class SellazaEBankingSoftCertJob : SellazaEBankingBaseJob
    {
        #region Constructor

        readonly SellazaEBankingSoftCertContractDTO _contract;
        public SellazaEBankingSoftCertJob(IHelperManager platformSpecificManager, SellazaEBankingSoftCertContractDTO c)
            : base(platformSpecificManager)
        {
            _contract = c;
        }
        #endregion

        #region Private Variables

        IFtxIntraService _ftxIntra;
        string _vendorApp;
        string _vendorVersion;
        private SellazaLoginCert _certMng;
        #endregion

        #region Overrides

        /// <summary>
        /// When overridden in a derived class, sets necessary data.
        /// </summary>
        /// <param name="ftxIntraService">FTX internal service provider.</param>
        /// <param name="ftxLogger">Contract log manager.</param>
        /// <param name="contractDetailDto">Communication data.</param>
        /// <param name="languageCode">Language code.</param>
        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType).ConfigureAwait(continueOnCapturedContext: false);
            _vendorApp = GetSwCode();
            _vendorVersion = GetSwVersion();
            _ftxIntra = ftxIntraService;

            // Built after base.SetData because it reads FtxLogger, LogType, LanguageCode and
            // SellazaEbankingParams, which the base call fills; ExecLogin, IsLoginRequiredTask
            // and ExecLogout all use it, so SetData must run first.
            _certMng = new SellazaLoginCert(SpecificPlatform, _ftxIntra, FtxLogger, LogType, _contract, LanguageCode, SellazaEbankingParams);
            
        }

        /// <summary>
        /// This job always reports Information as its interaction state.
        /// </summary>
        public override ExecStateDTO UserInteractionRequired
        {
            get { return ExecStateDTO.RunAttended; }
        }

        /// <summary>
        /// When overridden in a derived class, executes communication login step.
        /// </summary>
        /// <param name="item">Batch item.</param>
        /// <returns>Communication result.</returns>
        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh id per call ties the entry, exception and exit log lines of one login
            // attempt together.
            string logGUID = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered SellazaEBankingSoftCertJob.ExecLogin: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"",
                                      logGUID,
                                      BatchLogDto.Id,
                                      item.Id,
                                      item.Type).ConfigureAwait(continueOnCapturedContext: false);

            // Stays null unless login throws; it is the only signal for the fatal log below.
            ExceptionDispatchInfo exceptionCatch = null;
            ExeResult              ret;


            // Set before logging in so base-class members that read BatchLogItemDto see the item
            // being processed.
            BatchLogItemDto = item;

            try
            {
                ret = await _certMng.LoginTask().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                // The exception is captured here and logged only after the catch block, because
                // awaiting inside a catch is not allowed on this platform's C# version; the
                // captured info is never rethrown, so callers always get a result instead of an
                // exception.
                exceptionCatch = ExceptionDispatchInfo.Capture(ex);
                ret = new ExeResult();
                // Any thrown failure becomes result code -1 with status IspFatalError, and the
                // message carries the same log id as the log lines.
                ret.Result.ResultCode = -1;
                ret.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in SellazaEBankingSoftCertJob.ExecLogin: ExceptionMessage = \"{1}\"", logGUID, ex.Message);
                ret.Status = ExeStatus.IspFatalError;
            }

            if(exceptionCatch != null && exceptionCatch.SourceException != null)
                await FtxLogger.FatalExceptionTask(LogType, exceptionCatch.SourceException, "LogGuid = \"{0}\" Exception in SellazaEBankingSoftCertJob.ExecLogin: ", logGUID).ConfigureAwait(continueOnCapturedContext: false);
            
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SellazaEBankingSoftCertJob.ExecLogin:  ExeStatus = \"{1}\"",
                                      logGUID,
                                      ret.Status).ConfigureAwait(continueOnCapturedContext: false);
            return ret;
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            return await _certMng.IsLoginRequiredTask().ConfigureAwait(continueOnCapturedContext: false);
        }
        /// <summary>
        /// When overridden in a derived class, executes communication logout step.
        /// </summary>
        public override async Task ExecLogout()
        {
            await _certMng.LogoutTask().ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion
    }
}
