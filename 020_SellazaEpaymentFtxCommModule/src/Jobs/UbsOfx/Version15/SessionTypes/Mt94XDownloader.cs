/*
 * Fetches account statements for each account in the shared session data, one request at a time,
 * and writes them to two files. The first file uses the formatter chosen by the caller, and the
 * second is an OFX copy. Before each request the shared transaction counter and the sign-on client
 * timestamp are advanced. The first failing request ends the run, and its result code is mapped to
 * an ExeStatus. Once the main file has been written and confirmed, the OFX copy is extra: its
 * failures only add text to ResultDescription. The constructor requires shared data whose account
 * list is not null.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.FileFormat;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes {
    public class Mt94XDownloader {
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly CommModule.Common.IO.FileManager _fileManager;
        private readonly AccountManager _accountManager;
        /// <summary>
        /// Session state shared with other code; DownloadFileTask changes its TransactionIdCounter
        /// and SignOnRequest.DtClient.
        /// </summary>
        private UbsOfxSessionSharedData _sharedData;
        /// <summary>
        /// Always an Ofx formatter, used for the second copy after the caller's chosen format.
        /// </summary>
        private IFileFormat _ofxFormat;

        public Mt94XDownloader(IFtxLogManager ftxLogger, LogType logType, CommModule.Common.IO.FileManager fileManager, AccountManager accountManager, UbsOfxSessionSharedData sharedData) {
            _ftxLogger = ftxLogger;
            _logType = logType;
            _fileManager = fileManager;
            _accountManager = accountManager;

            // A null list throws, but an empty one is accepted and later makes DownloadFileTask
            // report "No data.".
            if (sharedData == null || sharedData.AccountList == null) {
                throw new Exception("Account list is empty!");
            }

            _sharedData = sharedData;
            _ofxFormat = new FileFormat.Ofx();
        }

        /// <summary>
        /// The result starts as IspContinue with code 0. Only a failed statement request, empty
        /// content or a failed write of the main file changes the status or the code.
        /// </summary>
        public async Task<ExeResult> DownloadFileTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem, IFileFormat fileFormatHandler, string ofxFileName)
        {
            var result = new ExeResult();
            result.Status = ExeStatus.IspContinue;
            result.Result.ResultCode = 0;

            var responseList = new List<AccountStatementDownloadResponse>();
            foreach (var item in _sharedData.AccountList)
            {
                // The counter and client time are advanced before each account's request, so they
                // also move for a request that fails.
                _sharedData.TransactionIdCounter++;
                _sharedData.SignOnRequest.DtClient = DateTime.Now.ToString("yyyyMMddHHmmss");
                var response = await _accountManager.GetAccountStatementTask(batchLogItem.Type, item.BankAcctInfo.BankAcctFrom.AcctId, item.BankAcctInfo.BankAcctFrom.BankId);
                // The first failing account ends the run: statements already fetched are dropped
                // and no file is written.
                if (response.Result.ResultCode != 0)
                {
                    result.Status = GetExeStatus(response.Result.ResultCode);
                    result.Result.ResultCode = response.Result.ResultCode;
                    result.Result.ResultDescription = response.Result.ResultDescription + ";" + String.Format("GetAccountStatementTask failed for AcctId = \"{0}\" BankId = \"{1}\"", item.BankAcctInfo.BankAcctFrom.AcctId, item.BankAcctInfo.BankAcctFrom.BankId);
                    return result;
                }

                responseList.Add(response);
            }

            // Each loop pass either returns or adds a response, so this branch is taken only when
            // AccountList is empty.
            if (responseList.Count <= 0)
            {
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = "No data.";
                result.Status = ExeStatus.IspNoMoreData;
                return result;
            }

            // The caller's formatter gets the whole list, so one file holds every account's
            // statement.
            string fileContent = fileFormatHandler.GetContent(responseList);
            if (string.IsNullOrEmpty(fileContent))
            {
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = "No data.";
                result.Status = ExeStatus.IspNoMoreData;
                return result;
            }

            var fileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            var appendCompleted = await _fileManager.AppendLineTask(fileInfo.FullFilePath, fileContent);

            // A failed write gives code 1097 and IspTerminate; the file was already created but is
            // not confirmed.
            if (!appendCompleted)
            {
                result.Result.ResultCode = 1097;//Error while writing in a file.
                result.Result.ResultDescription = String.Format("Cannot write in FullFilePath = \"{0}\"", fileInfo.FullFilePath);
                result.Status = ExeStatus.IspTerminate;
                return result;
            }

            // Confirmation text is only appended and never changes the status or the code.
            var confirmResult = await _fileManager.ConfirmReceivedFile(logGuid, fileInfo);
            if (!string.IsNullOrEmpty(confirmResult.ResultDescription))
            {
                result.Result.ResultDescription += "; " + confirmResult.ResultDescription;
            }

            // From here on, failures only add to ResultDescription; the result keeps IspContinue
            // and code 0.
            var ofxFileContent = _ofxFormat.GetContent(responseList);
            if (string.IsNullOrEmpty(ofxFileContent))
            {
                result.Result.ResultDescription += "; Not possible to convert into OFX format";
                return result;
            }

            var ofxFileInfo = await _fileManager.CreateFile4DownloadedContentTask(
                                        ofxFileName,
                                        "OFX.STMTS",
                                        "c:\\recData\\",
                                        "c:\\recData\\",
                                        contractDetail.Id,
                                        batchLogItem.Id);
            var ofxAppendCompleted = await _fileManager.AppendLineTask(ofxFileInfo.FullFilePath, ofxFileContent);

            if (!ofxAppendCompleted)
            {
                result.Result.ResultDescription += String.Format("Cannot write in FullFilePath = \"{0}\"", ofxFileInfo.FullFilePath);
                return result;
            }

            var confirmResultOfx = await _fileManager.ConfirmReceivedFile(logGuid, ofxFileInfo);
            if (!string.IsNullOrEmpty(confirmResultOfx.ResultDescription))
            {
                result.Result.ResultDescription += "; " + confirmResultOfx.ResultDescription;
            }

            return result;
        }

        /// <summary>
        /// Maps 0 to continue, -1 to no more data, 9 and 99 to terminate, and anything else to
        /// fatal. DownloadFileTask calls it only with nonzero codes, so case 0 is not reached from
        /// there.
        /// </summary>
        private ExeStatus GetExeStatus(Int32 resultCode)
        {
            switch (resultCode)
            {
                case 0:
                    return ExeStatus.IspContinue;
                case (-1):
                    return ExeStatus.IspNoMoreData;
                case 9://Unknown error from UBS side.
                case 99:// HTTP Error code.
                    return ExeStatus.IspTerminate;
                default:
                    return ExeStatus.IspFatalError;
            }
        }
    }
}
