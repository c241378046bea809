/*
 * Connects one contract to the bank's OFX-style service and routes batch work to per-type session
 * handlers. The constructor builds connection parameters from a config file and creates a login
 * manager and an account manager; the account manager shares one SessionSharedData with every
 * handler created later. LoginTask logs in, fetches the account list and keeps only the accounts
 * that report a balance amount. ExecuteTask then builds a handler for the batch item type; the
 * download handlers receive that filtered list, so login must come first. LogOutTask clears the
 * list and resets the shared transaction counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.DTA;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.Pain001;
using Accounts = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211
{
    public class UbsOfx : UbsBase, IUbsOfx
    {
        #region Variables

        private ContractDetailDTO _contract;

        private UbsOfxParams _ubsOfxParams;

        /// <summary>
        /// State held for the whole session: the transaction counter and id delegate. The account
        /// manager and each upload or download handler receive this same instance.
        /// </summary>
        private Contracts.BankProtocols.SessionSharedData _sharedData;

        private ILogin _loginManager;

        private AccountManager _accountManager;

        /// <summary>
        /// Stays null until a login returns account data. Set back to null on logout, so download
        /// handlers built before a login get null.
        /// </summary>
        private List<Accounts.AccountInfo> _accounts;

        #endregion

        #region Properties

        #endregion

        #region Public methods

        public UbsOfx(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, ContractDetailDTO contract, string languageCode, string vendorApplication, string vendorVersion)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            _contract = contract;

            // The counter starts at zero. The delegate is bound to this instance's
            // GetTransactionId, so every component holding the shared data draws ids through one
            // source.
            _sharedData = new SessionSharedData();
            _sharedData.TransactionIdCounter = 0;
            _sharedData.GetTransactionId = new GetTransactionIdDelegate(GetTransactionId);

            DialogManager dialogManager = new DialogManager(ftxIntraService, ftxLogger);
            // isAccessKey is passed as false, so the user agent is always
            // UbsOfxConstants.USER_AGENT for this class.
            _ubsOfxParams = GetUbsOfxParams(false, _contract.BankId, languageCode, vendorApplication, vendorVersion);

            // The dialog manager is only handed to the login manager; nothing else here uses it.
            _loginManager = new Login.OfflineReader.LoginManager(specificPlatform, ftxLogger, logType, _ubsOfxParams, dialogManager, ftxIntraService);
            _accountManager = new AccountManager(ftxIntraService, specificPlatform, ftxLogger, logType, _contract.Number, _sharedData, _ubsOfxParams);
        }

        public async Task<ExeResult> LoginTask(BatchLogDTO batchLog, BatchLogItemDTO batchLogItem)
        {
            string logGuid = Guid.NewGuid().ToString();
            return await ExecuteHandledTask(
                async () => await DoLoginTask(logGuid, batchLog, batchLogItem),
                "UbsOfx.LoginTask", FtxLogger, LogType);
        }

        private async Task<ExeResult> DoLoginTask(string logGuid, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem)
        {
            await FtxLogger.DebugTask(LogType, "Entered UbsOfx.LoginTask: BatchLogDTO.Id = \"{0}\" BatchLogItemDTO.Id = \"{1}\"", batchLog.Id, batchLogItem.Id);

            ExeResult result = await _loginManager.LoginTask(_contract, batchLog);
            // Any status other than IspContinue is returned as is. Accounts are not fetched and
            // _accounts keeps whatever value it had before.
            if (result.Status != ExeStatus.IspContinue)
            {
                await FtxLogger.DebugTask(LogType, "Exit UbsOfx.LoginTask:  Status = \"{0}\" {1}", result.Status, result.Result);
                return result;
            }

            DataResult<List<Accounts.AccountInfo>> dataResult = await _accountManager.GetAccounts();
            // A failed account fetch marks the whole login as IspFatalError, but the method does
            // not return here. If Data is still non-null, the list is filtered and logged below.
            if (dataResult.Result.ResultCode != 0)
            {
                result.Result.ResultCode = dataResult.Result.ResultCode;
                result.Result.ResultDescription = "Not possible to obtain accounts; ResultDescription: " + dataResult.Result.ResultDescription;
                result.Status = ExeStatus.IspFatalError;
            }

            // additional initialization required after LoginTask
            await FtxLogger.InfoTask(LogType, "Accounts.Count = \"{0}\"", dataResult.Data == null ? "NULL" : dataResult.Data.Count.ToString());

            if (dataResult.Data != null)
            {
                // An account is kept only if BankAcctInfo, UbsBankAcctInfo and a non-empty BalAmt
                // are all present. For example, three accounts where one has BalAmt "" leave two
                // in _accounts.
                _accounts = dataResult.Data.Where(a => a.BankAcctInfo != null && a.BankAcctInfo.UbsBankAcctInfo != null && !string.IsNullOrEmpty(a.BankAcctInfo.UbsBankAcctInfo.BalAmt))
                    .ToList<Accounts.AccountInfo>();
                await FtxLogger.InfoTask(LogType, "Accounts.Count = \"{0}\" after removing special accounts", _accounts.Count.ToString());

                // This predicate is the exact negation of the filter above, so each returned
                // account is either kept or logged here once.
                foreach (Accounts.AccountInfo a in dataResult.Data.Where(a => a.BankAcctInfo == null || a.BankAcctInfo.UbsBankAcctInfo == null || string.IsNullOrEmpty(a.BankAcctInfo.UbsBankAcctInfo.BalAmt)))
                {
                    string reason = String.Empty;
                    // The checks run from the outermost object inward, so the reason names the
                    // first missing level and never dereferences a null one.
                    if (a.BankAcctInfo == null)
                        reason = "BankAcctInfo (<BANKACCTINFO>) = null";
                    else if (a.BankAcctInfo.UbsBankAcctInfo == null)
                        reason = "<UBS.BANKACCTINFO> is null";
                    else if (String.IsNullOrEmpty(a.BankAcctInfo.UbsBankAcctInfo.BalAmt))
                        reason = "<UBS.BANKACCTINFO> <BALAMT/> </UBS.BANKACCTINFO> is null";
                    await FtxLogger.InfoTask(LogType, "Skipped the account with Desc = \"{0}\" and {1}", a.Desc, reason);
                }
            }
            else
            {
                // With no data, handlers built afterwards receive a null account list.
                _accounts = null;
            }

            return result;
        }

        public async Task LogOutTask()
        {
            // The login manager's logout completes before local state is cleared.
            await _loginManager.LogoutTask(_contract);

            _accounts = null;

            // Resetting the counter makes the next session start its transaction ids from zero
            // again.
            _sharedData.TransactionIdCounter = 0;
        }

        public async Task<bool> IsLoginRequiredTask()
        {
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered UbsOfx.IsLoginRequiredTask", logGuid);

            bool isLoginRequired = false;
            // The result is nested. The outer result comes from the ExecuteHandledDataTask wrapper
            // and the inner one from GetAccounts. A nonzero code at either level means a login is
            // required.
            DataResult<DataResult<List<Accounts.AccountInfo>>> dataResult = await ExecuteHandledDataTask(async () => await GetLoginDataTask(),
                logGuid, "UbsOfx.IsLoginRequiredTask", FtxLogger, LogType);
            if (dataResult.Result.ResultCode != 0)
            {
                isLoginRequired = true;
            }
            else
            {
                DataResult<List<Accounts.AccountInfo>> accounts = dataResult.Data;
                isLoginRequired = accounts.Result.ResultCode != 0;
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit UbsOfx.IsLoginRequiredTask: IsLoginRequired = \"{1}\"", logGuid, isLoginRequired);

            return isLoginRequired;
        }

        /// <summary>
        /// Probes the session by asking for the account list; it is used only as a check by
        /// IsLoginRequiredTask.
        /// </summary>
        private async Task<DataResult<List<Accounts.AccountInfo>>> GetLoginDataTask()
        {
            return await _accountManager.GetAccounts();
        }

        public async Task<ExeResult> ExecuteTask(string logGuid, BatchLogItemDTO batchLogItem)
        {
            return await ExecuteHandledTask(
                async () => await DoExecuteTask(logGuid, batchLogItem),
                "UbsOfx.ExecuteTask", FtxLogger, LogType);
        }

        private async Task<ExeResult> DoExecuteTask(string logGuid, BatchLogItemDTO batchLogItem)
        {
            // A new handler is built for every call, each with the current _accounts and the same
            // shared data.
            ISessionHandler sessionHandler = GetSessionHandler(batchLogItem.Type);
            if (sessionHandler != null)
            {
                return await sessionHandler.ExecuteTask(logGuid, _contract, batchLogItem);
            }
            else
            {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid);

                ExeResult ret = new ExeResult();
                ret.Status = ExeStatus.IspFatalError;
                // Code 9 together with IspFatalError marks a batch item type that has no handler
                // in GetSessionHandler.
                ret.Result.ResultCode = 9;
                ret.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", logGuid);
                return ret;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Maps a batch item type to its handler. Both Mt942 types share Mt942DownloadHandler.
        /// InitHandler gets neither parameters nor shared data. Any other type returns null, which
        /// DoExecuteTask reports as unsupported.
        /// </summary>
        private ISessionHandler GetSessionHandler(SessionTypeDTO type)
        {
            ISessionHandler ret = null;

            switch (type)
            {
                case SessionTypeDTO.OutDta: ret = new DtaUploadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _ubsOfxParams, _sharedData);
                    break;

                case SessionTypeDTO.InMt940: ret = new Mt940DownloadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _ubsOfxParams, _sharedData, _contract.Number, _accounts);
                    break;

                case SessionTypeDTO.InEsr: ret = new EsrDownloadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _ubsOfxParams, _sharedData, _contract.Number, _accounts);
                    break;
                    
                case SessionTypeDTO.InMt942Intra:
                case SessionTypeDTO.InMt942Vm: ret = new Mt942DownloadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _ubsOfxParams, _sharedData, _contract.Number, _accounts);
                    break;

                case SessionTypeDTO.XInitUpld:
                    ret = new InitHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType);
                    break;

                case SessionTypeDTO.OutP001: ret = new Pain001UploadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _ubsOfxParams, _sharedData);
                    break;
            }

            return ret;
        }                

        /// <summary>
        /// Proxy host and credentials always come from the WinHttpProxy section of
        /// isclnt.config.txt and default to empty strings.
        /// </summary>
        private UbsOfxParams GetUbsOfxParams(
            bool isAccessKey,
            string bankId,
            string languageCode,
            string vendorApplication,
            string vendorVersion)
        {
            UbsOfxParams UbsOfxParams = new UbsOfxParams()
            {
                HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", String.Empty, ".\\isclnt.config.txt"),
                HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", String.Empty, ".\\isclnt.config.txt"),
                HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", String.Empty, ".\\isclnt.config.txt"),
            };

            // The per-bank OverwriteParameters flag defaults to "N" and is upper-cased first, so
            // "y" and "Y" both enable it. With the flag set but no URL key, Url becomes an empty
            // string rather than the constant.
            bool bOverwriteParm = (SpecificPlatform.ConfigManager.GetProfileValue(bankId, "OverwriteParameters", "N", ".\\isclnt.config.txt").ToUpper() == "Y") ? true : false;
            UbsOfxParams.Url = bOverwriteParm ? SpecificPlatform.ConfigManager.GetProfileValue(bankId, "URL", String.Empty, ".\\isclnt.config.txt") : UbsOfxConstants.URL;
            // Chooses between the two constant user agents. The only caller in this class passes
            // false.
            UbsOfxParams.UserAgent = isAccessKey ? UbsOfxConstants.USER_AGENT_ACCESS_KEY : UbsOfxConstants.USER_AGENT;
            UbsOfxParams.VendorApplication = vendorApplication;
            UbsOfxParams.VendorVersion = vendorVersion;
            UbsOfxParams.LanguageCode = languageCode;

            return UbsOfxParams;
        }

        #endregion
    }
}
