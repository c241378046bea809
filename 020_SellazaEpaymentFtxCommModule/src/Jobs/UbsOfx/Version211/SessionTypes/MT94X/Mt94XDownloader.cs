/*
 * Collects bank statements for each configured account, keeps those that hold at least one
 * transaction, and turns them into downloaded files. The caller's format handler renders the main
 * file, which is created, written and confirmed through the file manager. The same statements are
 * then rendered as OFX into a second file, which is confirmed the same way. Every outcome comes
 * back as an ExeResult. Errors before the main file is confirmed set a failing status and code,
 * while errors in the OFX stage only extend the description.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.FileFormat;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X
{
    public class Mt94XDownloader
    {
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly FileManager _fileManager;
        private readonly AccountManager _accountManager;
        
        /// <summary>
        /// Set once in the constructor; each call walks it in list order and requests statements
        /// for every entry.
        /// </summary>
        private List<AccountInfo> _accounts;
        /// <summary>
        /// Built in the constructor with the same logger and log type. It renders the second,
        /// OFX-formatted file independently of the handler passed to DownloadFileTask.
        /// </summary>
        private IFileFormat _ofxFormat;

        public Mt94XDownloader(IFtxLogManager ftxLogger, LogType logType, FileManager fileManager, AccountManager accountManager, List<AccountInfo> accounts)
        {
            _ftxLogger = ftxLogger;
            _logType = logType;
            _fileManager = fileManager;
            _accountManager = accountManager;
            // Only the account list is checked. The other dependencies have already been stored by
            // this point and may be null.
            if (accounts == null)
            {
                throw new Exception("Account list is NULL!");
            }

            _ofxFormat = new Ofx(ftxLogger, logType);
            _accounts = accounts;
        }

        /// <summary>
        /// Returns code 0 with IspContinue on success, and also when only the OFX stage fails. It
        /// returns 99 with IspFatalError when every account either failed or had no data and at
        /// least one failed, or when rendering yields empty content. It returns 1 with
        /// IspNoMoreData when no account failed and none had transactions. It returns 99 with
        /// IspTerminate when the main file cannot be created or written.
        /// </summary>
        public async Task<ExeResult> DownloadFileTask(
            string logGuid,
            ContractDetailDTO contractDetail,
            BatchLogItemDTO batchLogItem,
            IFileFormat fileFormatHandler,
            string ofxFileName)
        {
            var exeResult = new ExeResult
            {
                Status = ExeStatus.IspContinue,
                Result = { ResultCode = 0}
            };

            // Holds only successful results that contain transactions; both renderings receive
            // this same list.
            var accountListForDownload = new List<AccountStatementResult>();

            // Separates an all-failed session (fatal) from one that simply found no transactions
            // (no data).
            int sessionFailureCount = 0;
            
            // Gathers one line per failed account; it becomes the result description only on the
            // fatal path below.
            var errorLogger = new StringBuilder();

            foreach (var acct in _accounts)
            {
                AccountStatementResult accountResult;
                accountResult = await _accountManager.GetTransactions(
                            batchLogItem.Type,
                            acct.BankAcctInfo.BankAcctFrom.AcctId,
                            acct.BankAcctInfo.BankAcctFrom.BankId);
                // A nonzero code marks this account as failed, but the loop moves on to the next
                // account. With three accounts where one fails, one is empty and one has
                // transactions, the session continues with a single statement.
                if (accountResult.Result.ResultCode != 0)
                {
                    sessionFailureCount++;
                    string logText =
                        $"GetTransactions failed for AcctId = \"{acct.BankAcctInfo.BankAcctFrom.AcctId}\" BankId = \"{acct.BankAcctInfo.BankAcctFrom.BankId}\" ResultCode = \"{accountResult.Result.ResultCode}\" ResultDescription = \"{accountResult.Result.ResultDescription}\"";
                        
                    await _ftxLogger.ErrorTask(_logType, logText);
                    errorLogger.AppendLine(logText);
                    continue;
                }

                // The whole result is kept if any statement response in the list has a non-empty
                // transaction list. Sibling statements without transactions stay inside it.
                if (accountResult.OfxAccountStatementResponse != null &&
                    accountResult.OfxAccountStatementResponse.BankMsgsRsV1 != null &&
                    accountResult.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList != null &&
                    accountResult.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList.Exists(s => s.StmtRs != null &&
                                                                                                     s.StmtRs.BankTranList !=
                                                                                                     null &&
                                                                                                     s.StmtRs.BankTranList
                                                                                                         .StmtTrn !=
                                                                                                     null &&
                                                                                                     s.StmtRs.BankTranList
                                                                                                         .StmtTrn
                                                                                                         .Count > 0)
                )
                {
                    accountListForDownload.Add(accountResult);
                }
                else
                {
                    await _ftxLogger.InfoTask(_logType,
                        "No transactions for  AcctId = \"{0}\" BankId = \"{1}\"",
                        acct.BankAcctInfo.BankAcctFrom.AcctId, acct.BankAcctInfo.BankAcctFrom.BankId);
                }
            }

            // Partial failures are tolerated. With one failed account and one account with data,
            // the session proceeds, and the failure text is not carried into the returned result.
            if (accountListForDownload.Count <= 0 && sessionFailureCount > 0)
            {
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = errorLogger.ToString();
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
                
            }
            
            // Reached here only when no account failed, so an empty list means there was nothing
            // to download.
            if (accountListForDownload.Count <= 0)
            {
                exeResult.Result.ResultCode = 1;
                exeResult.Result.ResultDescription =
                    "No data.";
                exeResult.Status = ExeStatus.IspNoMoreData;
                return exeResult;
            }
           
            // Rendered by the caller-supplied handler, so the main file's format depends on the
            // caller. An empty or null string is treated as fatal.
            string content = await fileFormatHandler.GetContent(accountListForDownload);
            string fullContent = content;
            
            if (string.IsNullOrEmpty(fullContent))
            {
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription =
                    string.Format("Not possible to create content from AccountStatementResult for the session type {0}",
                        batchLogItem.Type);
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

            // Creates the target file from the contract and batch item. A null result stops the
            // session with IspTerminate.
            var commModuleDownFileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

            if (commModuleDownFileInfo == null)
            {
                var logText =
                   string.Format("Not possible to create empty file for downloaded content - session type {0}",
                        batchLogItem.Type);
                    
                await _ftxLogger.FatalTask(_logType, logText);
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = logText;
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }

            // Reports success as a boolean. A write failure stops the session, although the empty
            // file already exists.
            var res = await _fileManager.AppendLineTask(commModuleDownFileInfo.FullFilePath, fullContent);
            if (!res)
            {
                var logText =
                    string.Format("Cannot write in FullFilePath = \"{0}\"",
                        commModuleDownFileInfo.FullFilePath);

                await _ftxLogger.FatalTask(_logType, logText);
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = logText;
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }

            // Only the confirmation's description is used. Its result code is not examined, and
            // any text is appended after a "; " separator.
            Result fileResult = await _fileManager.ConfirmReceivedFile(
                logGuid,
                commModuleDownFileInfo);

            if (!string.IsNullOrEmpty(fileResult.ResultDescription))
            {
                exeResult.Result.ResultDescription += "; " + fileResult.ResultDescription;
            }

            // From here on, the main file is already confirmed. Each failure below extends the
            // description and returns early, leaving the code at 0 and the status at IspContinue.
            string fullContentOfx = await _ofxFormat.GetContent(accountListForDownload);
            if (string.IsNullOrEmpty(fullContentOfx))
            {
                exeResult.Result.ResultDescription += "Not possible to convert into OFX format";
                return exeResult;
            }

            // This overload takes an explicit name, the type "OFX.STMTS", fixed directories, and
            // the contract and batch item ids, rather than deriving them from the DTOs.
            var commModuleDownFileOfxInfo = await _fileManager.CreateFile4DownloadedContentTask(
                                                     ofxFileName,
                                                     "OFX.STMTS",
                                                     "c:\\recData\\",
                                                     "c:\\recData\\",
                                                     contractDetail.Id,
                                                     batchLogItem.Id);

            if (commModuleDownFileOfxInfo == null)
            {
                string logText = string.Format("Not possible to create empty file for ofx formatted content - session type {0}", batchLogItem.Type);
                await _ftxLogger.FatalTask(_logType, logText);
                exeResult.Result.ResultDescription += "Not possible to create empty file for ofx formatted content";
                return exeResult;
            }

            var resOfxContent = await _fileManager.AppendLineTask(commModuleDownFileOfxInfo.FullFilePath, fullContentOfx);
            if (!resOfxContent)
            {
                string logText = string.Format("Cannot write Ofx formatted content in FullFilePath = \"{0}\"", commModuleDownFileOfxInfo.FullFilePath);
                await _ftxLogger.FatalTask(_logType, logText);
                exeResult.Result.ResultDescription += logText;
                return exeResult;
            }

            // Confirms the OFX file under the same logGuid as the main file. As before, only its
            // description is appended.
            Result ownFileResult = await _fileManager.ConfirmReceivedFile(                                                   logGuid,
                                                   commModuleDownFileOfxInfo);

            if (!string.IsNullOrEmpty(ownFileResult.ResultDescription))
            {
                exeResult.Result.ResultDescription += "; " + ownFileResult.ResultDescription;
            }
         
            return exeResult;
        }
    }
}
