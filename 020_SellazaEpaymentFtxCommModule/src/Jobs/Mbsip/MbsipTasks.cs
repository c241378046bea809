/*
 * Runs one batch's file exchange with an MBSIP gateway through the platform's IMbsipManager.
 * LoginTask initializes the manager, opens a TCP/SSL connection and signs in with the contract's
 * credentials. UploadDownloadP0001 then takes the item's P001 file from the intra service, sends
 * it, derives the answer's name, receives the answer and attaches it to the batch log item. Logout
 * signs out and then closes the connection. All gateway calls go through one manager instance, so
 * a caller must log in before the exchange and log out after it.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Mbsip
{
    public class MbsipTasks : BaseService
    {
        /// <summary>
        /// Taken from the platform helper. The login, the file exchange and the logout all call
        /// this same object.
        /// </summary>
        private IMbsipManager _mbsipManager;
        private FileManager _fileManager;
        /// <summary>
        /// Supplies the user ID and password, plus the contract whose number, host and port
        /// LoginTask uses.
        /// </summary>
        private MbsipContractDTO _MbsipContract;
        private BatchLogDTO _batchLog;
        private IHelperManager _helperManager;
        /// <summary>
        /// Handed to the manager's Initialize call so the manager can write through the FTX log
        /// manager.
        /// </summary>
        private ILogger _injectLogger;
        private string _dateStart;
        private string _dateEnd;
        private string _languageCode;

        /// <summary>
        /// The FileManager is built from the base class's FtxIntra, FtxLogger and LogType, so it
        /// relies on the base constructor having set them.
        /// </summary>
        public MbsipTasks(
            IFtxLogManager ftxLogger, 
            LogType logType, 
            IFtxIntraService ftxIntraService, 
            MbsipContractDTO contract,
            BatchLogDTO batchLog, 
            IHelperManager specificPlatform,
            string languageCode)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            _MbsipContract = contract;
            _batchLog = batchLog;
            _helperManager = specificPlatform;
            _mbsipManager  = specificPlatform.MbsipManager;
            _fileManager = new FileManager(_helperManager, FtxIntra, FtxLogger, LogType);
            _languageCode = languageCode;
            // The cast requires ftxLogger to be an FtxLogManager; any other IFtxLogManager makes
            // the constructor throw InvalidCastException.
            _injectLogger = new MbsipLogWrapper((FtxLogManager)ftxLogger);
        }

        public async Task<ExeResult> LoginTask(LoginRequest request)
        {
            // Each entry point writes its name to both the batch log and the application log.
            string _funcName = "MbsipTasks.LoginTask";
            await FtxLogger.InfoTask(LogType.LogByBatchLogId, _funcName);
            await FtxLogger.InfoTask(LogType.Application, _funcName);
            // A failed login reports IspFatalError, so the caller fails the batch instead of
            // continuing without a session.
            var failed = new ExeResult() { Status = ExeStatus.IspFatalError };
            failed.Result.ResultCode = 1;
            failed.Result.ResultDescription = "MBSIP login failed.";
            try
            {
                bool bInit = await _mbsipManager.Initialize(false, true, _injectLogger);
                string _mbsipUserId   = _MbsipContract.UserID;
                // The contract number is passed as the user code in the sign-in on the step after
                // the connect.
                string _mbsipUserCode = _MbsipContract.Contract.Number;
                string _mbsipUserPass = _MbsipContract.Password;
                // The TCP/SSL connection must exist before the aggregate sign-in on the next step
                // uses it. The server is the contract's host and port, where they are set.
                var contract = _MbsipContract.Contract;
                // Example: an empty Host and a Port of 0 give a connection to "mbsip.example" on
                // port 5048, while Port 443 with a set host uses that host on 443.
                bool bSsl = await _mbsipManager.ConnectTcpSsl(string.IsNullOrEmpty(contract.Host) ? "mbsip.example" : contract.Host, contract.Port == 0 ? 5048 : (int)contract.Port);

                bool bAggConnect = await _mbsipManager.AggregateConnectMbsip(_mbsipUserId, _mbsipUserCode, _mbsipUserPass);
                // All three steps run before this check, so the connect and sign-in are attempted
                // even when Initialize returned false.
                if (!(bInit && bSsl && bAggConnect))
                {
                    // The caller logs out only after a successful login, so the connection is
                    // closed here.
                    await Logout();
                    return failed;
                }
            }
            catch (Exception ex)
            {
                // The exception text goes to both logs and the same IspFatalError result is
                // returned. No logout is made on this path.
                await FtxLogger.InfoTask(LogType.LogByBatchLogId, ex.ToString());
                await FtxLogger.InfoTask(LogType.Application, ex.ToString());
                return failed;
            }

            // IspContinue is returned only when initialisation, the SSL connect and the gateway
            // sign-in all succeeded.
            return new ExeResult() { Status = ExeStatus.IspContinue };
        }

        /// <summary>
        /// Always true, so the caller always runs LoginTask.
        /// </summary>
        public async Task<bool> IsLoginRequiredTask()
        {
            return true;
        }

        /// <summary>
        /// Returns the language code given to the constructor unchanged.
        /// </summary>
        public string GetLanguageCode()
        {
            return _languageCode;
        }

        private async Task<LoginResult> DoLoginTask(LoginRequest request)
        {
            return new LoginResult();
        }

        public async Task<UserCredentialResponse> GetUserIdAndPasswordTask(
            string userId, int loginAttempt, string lastLoginErrMsg, ContractDetailDTO contractDetail, BatchLogDTO batchLog)
        {
            return new UserCredentialResponse();
        }

        public async Task<ExeResult> DownloadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item)
        {
            return new ExeResult();
        }

        private async Task<ExeResult> DoDownloadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item)
        {
            return new ExeResult();
        }

        public async Task<ExeResult> UploadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item, String lang)
        {
            return new ExeResult();
        }

        public async Task<ExeResult> DoUploadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item, string lang)
        {
            return new ExeResult();
        }

        /// <summary>
        /// Both results are ignored. Any exception is logged instead of thrown, so the caller
        /// always gets a new default ExeResult back.
        /// </summary>
        public async Task<ExeResult> Logout()
        {
            string _funcName = "MbsipTasks.Logout";
            await FtxLogger.InfoTask(LogType.LogByBatchLogId, _funcName);
            await FtxLogger.InfoTask(LogType.Application, _funcName);
            try
            {

                // Sign-out runs before the TCP/SSL disconnect, while the connection it uses is
                // still open.
                bool bAggDisconnect = await _mbsipManager.AggregateDisConnectMbsip();

                bool bSslDisconnect = await _mbsipManager.DisConnectTcpSsl();
            }
            catch (Exception ex)
            {
                await FtxLogger.InfoTask(LogType.LogByBatchLogId, ex.ToString());
                await FtxLogger.InfoTask(LogType.Application, ex.ToString());
            }
            return new ExeResult()  ;
        }

        /// <summary>
        /// Each failure step logs to both logs and returns IspFatalError at once, so later steps
        /// run only after earlier ones succeed. Exceptions are logged and rethrown rather than
        /// turned into a result.
        /// </summary>
        public async Task<ExeResult> UploadDownloadP0001(ContractDetailDTO contractDto, BatchLogItemDTO item)
        {
            ExeResult bankResult = new ExeResult();
            try
            {
                // Loads the P001 file for this batch log item from the intra service and sends its
                // raw bytes unchanged.
                FileInfoExt fileP001 = await _fileManager.DownloadFileFromIntraServiceTask(item, FileExtension.P001);
                var bytes = fileP001.ContentBytes;

                // On success, result01.FileName holds the name of the file that was sent. The
                // answer's name is derived from it.
                IMbsipResults01 result01 = await _mbsipManager.AggregateSendFile(bytes);

                if (result01.Success)
                {
                    await FtxLogger.InfoTask(LogType.LogByBatchLogId, "File upload success.");
                    await FtxLogger.InfoTask(LogType.Application, "File upload success.");

                    // A null name comes back if the conversion failed, and it is then passed to
                    // the receive call as is.
                    string receiveFileName = ConvertSendToReceiveFileName(result01.FileName);

                    IMbsipResults02 result02 = await _mbsipManager.AggregateReceiveFile(receiveFileName);

                    if (result02.Success)
                    {
                        await FtxLogger.InfoTask(LogType.LogByBatchLogId, "File download success.");
                        await FtxLogger.InfoTask(LogType.Application, "File download success.");
                        //ACK file add

                        string strContent = System.Text.Encoding.UTF8.GetString(result02.FileBytes, 0, result02.FileBytes.Length);

                        // The response bytes are decoded as UTF-8 and attached under a fixed name.
                        // A failed attach fails the item, as a failed upload or download does.
                        bool err = await _fileManager.AddFile2BatchLogItem(item, contractDto, "Pain001-response.xml", strContent, "AUTO.PTK.DNT");
                        // AddFile2BatchLogItem returns true on success, so false here means the
                        // attach failed.
                        if (!err)
                        {
                            bankResult.Status = ExeStatus.IspFatalError;
                            return bankResult;
                        }

                    }
                    else
                    {
                        await FtxLogger.InfoTask(LogType.LogByBatchLogId, "File download failed.");
                        await FtxLogger.InfoTask(LogType.Application, "File download failed.");
                        bankResult.Status = ExeStatus.IspFatalError;
                        return bankResult;

                    }
                }
                else
                {
                    await FtxLogger.InfoTask(LogType.LogByBatchLogId, "File upload failed.");
                    await FtxLogger.InfoTask(LogType.Application, "File upload failed.");
                    bankResult.Status = ExeStatus.IspFatalError;
                    return bankResult;
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown, so the job fails the item's batch.
                await FtxLogger.InfoTask(LogType.LogByBatchLogId, ex.ToString());
                await FtxLogger.InfoTask(LogType.Application, ex.ToString());
                throw;
            }

            // Reached only when the file was sent, its answer fetched and attached.
            bankResult.Status = ExeStatus.IspContinue;
            return bankResult;
        }

        /// <summary>
        /// Replaces the ninth character (index 8) with 'R'. For example, "ABCDEFGHSXYZ" becomes
        /// "ABCDEFGHRXYZ". A name of fewer than nine characters, or null, makes the indexer throw.
        /// The exception is logged and null is returned.
        /// </summary>
        string ConvertSendToReceiveFileName(string sendName)
        {
            string receiveFileName = null;
            try
            {
                StringBuilder sb = new StringBuilder(sendName);
                sb[8] = 'R';
                receiveFileName = sb.ToString();
            }
            catch (Exception ex)
            {
                // The log tasks are started but not awaited, which keeps this method synchronous.
                FtxLogger.InfoTask(LogType.LogByBatchLogId, ex.ToString());
                FtxLogger.InfoTask(LogType.Application, ex.ToString());
            }

            return receiveFileName;
        }
    }
}
