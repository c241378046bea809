/*
 * Runs one bank session type for a Sobaco contract and keeps login state shared by all its steps.
 * A single SessionSharedData instance goes to the LoginManager and to the DTA, MT940 and ESR
 * handlers, so state set during login is visible to them. IsLoginRequiredTask compares that
 * state's LastCall with the current time, and LogOutTask resets LastCall. ExecuteTask picks a
 * handler from the batch item's type. Before creating a download handler it registers and attaches
 * an account list file, reads that file back and splits it into account lines, then passes the
 * outcome to the handler.
 */
using Sellaza.Epayment.Ftx.CommModule;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.SessionTypes;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco
{
    /// <summary>
    /// Service for one contract: the contract and parameters given to the constructor are used for
    /// every login and batch item this instance handles.
    /// </summary>
    public class Sobaco : BaseService
    {
        /// <summary>
        /// One instance for the object's lifetime; login, logout and the login-required check all
        /// read or write the same LastCall.
        /// </summary>
        private SessionSharedData _sharedData;
        private SobacoParams _sobacoParams;
        private ContractDetailDTO _contract;
        protected FileManager _fileManager;
        private LoginManager _loginManager;

        #region Constructors
        public Sobaco(IHelperManager specificPlatform,
                      IFtxLogManager ftxLogger,
                      LogType logType,
                      IFtxIntraService ftxIntra,
                      SobacoParams sobacoParams,
                      ContractDetailDTO contract) : base(ftxIntra, specificPlatform, ftxLogger, logType)
        {
            _sharedData = new SessionSharedData();
            _sharedData.LastCall = new DateTime(2000, 1, 1, 0, 0, 0);
            _contract = contract;
            _sobacoParams = sobacoParams;
            // Kept only as a LoginManager dependency and not stored on this class.
            DialogManager diaManager = new DialogManager(ftxIntra, ftxLogger);
            // A single FileManager is shared by this class, which reads the account list through
            // it, and by the DTA, MT940 and ESR handlers.
            _fileManager = new FileManager(SpecificPlatform, ftxIntra, ftxLogger, logType);
            _loginManager = new LoginManager(specificPlatform, ftxLogger, logType, diaManager, ftxIntra, sobacoParams);
        }
        #endregion

        #region Login

        /// <summary>
        /// Forwards to the LoginManager together with the shared state, so login results land in
        /// the same object the handlers later receive.
        /// </summary>
        public async Task<ExeResult> LoginTask(SobacoContractDTO contract, BatchLogDTO batchLog)
        {
            return await _loginManager.LoginTask(contract, batchLog, _sharedData);
        }

        /// <summary>
        /// Logs out through the LoginManager before resetting LastCall, so the reset happens only
        /// after LogoutTask finishes without throwing.
        /// </summary>
        public async Task LogOutTask()
        {
            string logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered Sobaco.LogOutTask", logGuid);

            await _loginManager.LogoutTask(_sharedData);
            _sharedData.LastCall = new DateTime(2000, 1, 1, 0, 0, 0);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.LogOutTask", logGuid);
        }

        public async Task<bool> IsLoginRequiredTask()
        {
            string logGuid = Guid.NewGuid().ToString();
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Entered Sobaco.IsLoginRequiredTask", logGuid);

            // A new login is required when the last call was more than 3.5 minutes ago. For
            // example, with LastCall at 10:00:00, the check returns false at 10:03:00 and true at
            // 10:04:00. LastCall starts at, and is reset to, the year 2000, so right after
            // construction or logout this returns true.
            bool loginRequired = DateTime.Now - new TimeSpan(0, 3, 30) > _sharedData.LastCall;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.IsLoginRequiredTask:  IsLoginRequired = \"{1}\"",
                logGuid, loginRequired);

            return loginRequired;
        }

        #endregion

        #region Batch execution

        /// <summary>
        /// Returns the handler's own result, or IspFatalError with ResultCode 9 when the batch
        /// item's type has no handler.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, BatchLogItemDTO batchLogItem)
        {
            ISessionHandler sessionHandler = await GetSessionHandler(batchLogItem);

            if (sessionHandler != null)
            {
                return await sessionHandler.ExecuteTask(logGuid, _contract, batchLogItem);
            }
            else
            {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid);

                return new ExeResult()
                {
                    Status = ExeStatus.IspFatalError,
                    Result = new Result()
                    {
                        ResultCode = 9,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", logGuid)
                    }
                };
            }
        }

        /// <summary>
        /// Builds a new handler on every call, so no handler state carries over between batch
        /// items. Any type other than the four listed leaves the result null.
        /// </summary>
        private async Task<ISessionHandler> GetSessionHandler(BatchLogItemDTO batchLogItem)
        {
            ISessionHandler result = null;
            switch (batchLogItem.Type)
            {
                case SessionTypeDTO.OutDta:
                    result = new DtaUploadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _fileManager,
                                                    _sobacoParams, _sharedData);
                    break;
                case SessionTypeDTO.InMt940:
                    // The account list is built before the handler exists, and the handler
                    // receives it whatever its status, including a failure.
                    AccountListResult accListResult1 = await GetAccountList(batchLogItem);
                    result = new Mt940DownloadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _fileManager,
                                                        _sobacoParams, _sharedData, accListResult1);
                    break;
                case SessionTypeDTO.InEsr:
                    AccountListResult accListResult2 = await GetAccountList(batchLogItem);
                    result = new EsrDownloadHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType, _fileManager,
                                                    _sobacoParams, _sharedData, accListResult2);
                    break;
                // The init handler needs neither the file manager, the parameters nor the shared
                // state.
                case SessionTypeDTO.XInitUpld:
                    result = new InitHandler(FtxIntra, SpecificPlatform, FtxLogger, LogType);
                    break;
            }
            return result;
        }
        #endregion

        #region Account list
        /// <summary>
        /// Assembles the account list for a download session. It registers a file under the
        /// SBO.ACC.LIST format, attaches it to the batch item, then finds the first attached file
        /// with that format, gets its path and reads its lines. Each failure returns early with
        /// IspFatalError and ResultCode -1. An empty list returns IspTerminate, and a non-empty one
        /// returns IspContinue with ResultCode 0.
        /// </summary>
        private async Task<AccountListResult> GetAccountList(BatchLogItemDTO batchLogItem)
        {
            string logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered Sobaco.GetAccountList: BatchLogItemDTO.Id = \"{1}\"", logGuid, batchLogItem.Id);

            // The registration uses a fixed name, directory and format. The same format string is
            // used by the attach call and by the lookup further down.
            Guid fileId = await FtxIntra.RegisterFile(_contract.Id, batchLogItem.Id, "receive.dat.txt", @"c:\temp", string.Empty, string.Empty, "SBO.ACC.LIST", false);

            await FtxIntra.AttachFile(batchLogItem.Id, fileId, "SBO.ACC.LIST");

            AccountListResult result = new AccountListResult();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetAttachedFiles: BatchLogItemDTO.Id = \"{1}\"", logGuid, batchLogItem.Id);

            // The attached files are read back from the service instead of using fileId directly,
            // so the path below comes from whatever file the service reports for that format.
            ListResult<FileInfoDTO> listFiles = await FtxIntra.GetAttachedFiles(batchLogItem.Id);

            // A null response and a response with a null List are both treated as a fatal failure
            // to read attachments.
            if (listFiles == null
                || listFiles.List == null)
            {
                result.Result.Status = ExeStatus.IspFatalError;
                result.Result.Result.ResultCode = -1;
                result.Result.Result.ResultDescription = "Not possible to obtain attached files!";

                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not possible to obtain attached files!\"", logGuid);

                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.GetAccountList: Status = \"{1}\"",
                    logGuid, result.Result.Status);

                return result;
            }
            else
            {
                // If several SBO.ACC.LIST files are attached to the same item, only the first one
                // in the returned list is used.
                result.AccountListFile = listFiles.List.FirstOrDefault(f => f.Format == "SBO.ACC.LIST");

                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Sobaco Account List File: FtxFilename = \"{1}\"",
                    logGuid, result.AccountListFile != null ? result.AccountListFile.FtxFilename : string.Empty, result.AccountListFile != null ? result.AccountListFile.OriginalPath : string.Empty);

                if (result.AccountListFile == null)
                {
                    result.Result.Status = ExeStatus.IspFatalError;
                    result.Result.Result.ResultCode = -1;
                    result.Result.Result.ResultDescription = "Not possible to obtain account list file!";

                    await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not possible to obtain account list file!\"", logGuid);

                    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.GetAccountList: Status = \"{1}\"",
                        logGuid, result.Result.Status);

                    return result;
                }
                else
                {
                    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetFilePath: FileId = \"{1}\"",
                        logGuid, result.AccountListFile.Id.ToString());

                    result.AccountListFileFullPath = await FtxIntra.GetFilePath(result.AccountListFile.Id);

                    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" FtxIntraService.GetFilePath returned: FilePath = \"{1}\"", logGuid, result.AccountListFileFullPath);

                    result.Accounts = await GetAccountList(logGuid, result.AccountListFileFullPath);

                    // Null here means reading or splitting the file failed; the overload below
                    // logs the exception and returns null.
                    if (result.Accounts == null)
                    {
                        result.Result.Status = ExeStatus.IspFatalError;
                        result.Result.Result.ResultCode = -1;
                        result.Result.Result.ResultDescription = "Not possible to obtain account list!";

                        await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not possible to obtain account list!\"", logGuid);

                        await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.GetAccountList: Status = \"{1}\"",
                            logGuid, result.Result.Status);

                        return result;
                    }
                    else
                    {
                        // An empty file is a distinct outcome: IspTerminate instead of
                        // IspFatalError, with the same ResultCode -1.
                        if (result.Accounts.Count == 0)
                        {
                            result.Result.Status = ExeStatus.IspTerminate;
                            result.Result.Result.ResultCode = -1;
                            result.Result.Result.ResultDescription = "No accounts provided!";

                            await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"No accounts provided!\"", logGuid);

                            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.GetAccountList: Status = \"{1}\"",
                                logGuid, result.Result.Status);

                            return result;
                        }
                        else
                        {
                            // Success is the only path that sets ResultCode 0 and an empty
                            // description.
                            result.Result.Status = ExeStatus.IspContinue;
                            result.Result.Result.ResultCode = 0;
                            result.Result.Result.ResultDescription = string.Empty;

                            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit Sobaco.GetAccountList: Status = \"{1}\"",
                                logGuid, result.Result.Status);

                            return result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the file through the FileManager and returns one entry per line, or null after
        /// logging any exception. The exception is captured in the catch block and logged after it,
        /// so the original stack trace is kept in the logged exception.
        /// </summary>
        private async Task<List<string>> GetAccountList(string logGuid, string fullPath)
        {
            ExceptionDispatchInfo capturedException = null;
            try
            {
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetFileContent", logGuid);

                string content = await _fileManager.GetFileContent(fullPath);

                // Splits only on CRLF and drops empty entries. For example, "A\r\n\r\nB\r\n" gives
                // ["A", "B"], while "A\nB" stays a single entry. A null content throws here, which
                // is caught and turned into null.
                return content.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }

            if (capturedException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in Mt940DownloadHandler.GetAccountList: ", logGuid);
            }

            // Reached only after an exception, because the try block returns on success.
            return null;
        }
        #endregion
    }
}
