/*
 * Downloads ESR files for every account in an already fetched account list and joins their
 * contents into one string that is handed to the base class to save. For each account, ExecuteTask
 * asks the server for a file list, then calls DownloadBesrFileTask for each listed name, which
 * fetches the file and then confirms its transfer. Every request is a form POST to the same
 * downloadBesr address and is checked in three stages: transport result, general result, then the
 * contract-specific server answer. Each POST stamps SharedData.LastCall, which is shared with the
 * other session handlers built on the same shared data.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.SessionTypes
{
    public class EsrDownloadHandler : DownloadHandlerBase, ISessionHandler
    {

        public EsrDownloadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, FileManager fileManager, SobacoParams sobacoParams, SessionSharedData sharedData, AccountListResult accountListResponse)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType, sobacoParams, accountListResponse, fileManager, sharedData)
        {
        }
        /// <summary>
        /// A failed account list ends the session at once with IspFatalError, and no request is
        /// sent.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            if (AccountListResponse.Result.Result.ResultCode != (int)Errors.Ok)
            {
                return new ExeResult
                    {
                        Result = AccountListResponse.Result.Result,
                        Status = ExeStatus.IspFatalError
                    };
            }
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Start download Esr", logGuid).ConfigureAwait(false);

            // Content is gathered across all accounts and files, in list order, and is saved once
            // at the end, so it is also saved when it is empty.
            String content = String.Empty;
            var exeresult = new ExeResult();

            foreach (var acc in AccountListResponse.Accounts)
            {
                var account = acc;

                var esrfileListResponse = await GetEsrFileList(logGuid, account, contractDetail.Number).ConfigureAwait(false);

                // On success this result is overwritten on each pass and is not returned; the
                // value from SaveDownloadedContent is returned instead.
                exeresult.Result = esrfileListResponse.Result;

                if (esrfileListResponse.Result.ResultCode != (int)Errors.Ok)
                {
                    // A failed list request for any account stops the whole run, and content
                    // already gathered for earlier accounts is not saved.
                    exeresult.Status = ExeStatus.IspFatalError;
                    return exeresult;
                }

                // A null or empty list for this account skips it; the next account is asked.
                if (esrfileListResponse.EsrFileList == null || esrfileListResponse.EsrFileList.Count == 0)
                {
                    continue;
                }
                foreach (var esrFile in esrfileListResponse.EsrFileList)
                {
                    var dresult = await DownloadBesrFileTask(logGuid, contractDetail.Number, account, esrFile).ConfigureAwait(false);
                    // A failed download or confirmation stops only this account's remaining files;
                    // the loop moves on to the next account, and content already added is kept.
                    if (dresult.Result.ResultCode != (int)Errors.Ok)
                        break;
                    content += dresult.FileContent;
                }
            }

            return await SaveDownloadedContent(logGuid, content).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns at the first failing stage with that stage's result and EsrFileList left null,
        /// which ExecuteTask treats like an empty list only if the result is Ok.
        /// </summary>
        async Task<EsrFileListResponse> GetEsrFileList(string logGuid, string account, string contract)
        {
            var endPoint = String.Format("accountBesrByUser={0}&func=downloadBesrList", account);

            string postUrl = String.Format("https://{0}/controlCC/downloadBesr", SobacoParams.Url);

            var httpResponse = await PostTask(logGuid, postUrl, endPoint).ConfigureAwait(false);
            // Set right after the POST, whether or not the request succeeded.
            SharedData.LastCall = DateTime.Now;

            var esrFileListResponse = new EsrFileListResponse();

            esrFileListResponse.Result = httpResponse.Result;
            if (esrFileListResponse.Result.ResultCode != (int)Errors.Ok)
                return esrFileListResponse;

            esrFileListResponse.Result = GetGeneralResult(httpResponse.Data);
            if (esrFileListResponse.Result.ResultCode != (int)Errors.Ok)
                return esrFileListResponse;

            Response response = GetServerAnswer(httpResponse.Data, contract);
            esrFileListResponse.Result = response.Result;
            if (esrFileListResponse.Result.ResultCode != (int)Errors.Ok)
                return esrFileListResponse;

            // Only the text between the BEGIN_FILE_LIST and END_FILE_LIST tags is scanned for file
            // names.
            String result = GetAnswerTagsValue(httpResponse.Data, "BEGIN_FILE_LIST", "END_FILE_LIST");

            esrFileListResponse.EsrFileList = new List<string>();
            // The lazy match runs from FILE_NAME=" to the next quote, even across line breaks.
            Regex jn = new Regex("FILE_NAME=\"[\\S\\s]*?\\\"", RegexOptions.Multiline | RegexOptions.CultureInvariant);
            var matches = jn.Matches(result);
            foreach (var s in matches)
            {
                var capture = (Match)s;
                if (capture.Success)
                {
                    // The whole match is stored, so the text FILE_NAME="a.txt" yields the entry
                    // FILE_NAME="a.txt", prefix and quotes included, and that entry is sent as
                    // besrFileName.
                    esrFileListResponse.EsrFileList.Add(capture.Value);
                }
            }

            return esrFileListResponse;
        }

        /// <summary>
        /// Two requests per file: the download, then a transfer confirmation sent only after the
        /// download passed all three checks.
        /// </summary>
        async Task<DownloadBesrFileResponse> DownloadBesrFileTask(string logGuid, string contract, string account, string fileName)
        {
            var downloadFileResponse = new DownloadBesrFileResponse();
            var endPoint = String.Format("accountBesrByUser={0}&besrFileName={1}&func=downloadBesrFile", account, fileName);

            string postUrl = String.Format("https://{0}/controlCC/downloadBesr", SobacoParams.Url);

            var httpResponse = await PostTask(logGuid, postUrl, endPoint).ConfigureAwait(false);

            SharedData.LastCall = DateTime.Now;

            downloadFileResponse.Result = httpResponse.Result;
            if (downloadFileResponse.Result.ResultCode != (int)Errors.Ok)
                return downloadFileResponse;

            downloadFileResponse.Result = GetGeneralResult(httpResponse.Data);
            if (downloadFileResponse.Result.ResultCode != (int)Errors.Ok)
                return downloadFileResponse;

            Response response = GetServerAnswer(httpResponse.Data, contract);
            downloadFileResponse.Result = response.Result;
            if (downloadFileResponse.Result.ResultCode != (int)Errors.Ok)
                return downloadFileResponse;
            // Content is set before the confirmation, so a failed confirmation returns both the
            // content and a failing Result; ExecuteTask then drops this content.
            downloadFileResponse.FileContent = response.File;
            // acknowledgeESR=OK confirms the transfer of this file name for this account.
            endPoint = String.Format("func=confirmESRTransfer&accountBesrByUser={0}&acknowledgeESR=OK&besrFileName={1}", account, fileName);

            postUrl = String.Format("https://{0}/controlCC/downloadBesr", SobacoParams.Url);

            httpResponse = await PostTask(logGuid, postUrl, endPoint).ConfigureAwait(false);
            SharedData.LastCall = DateTime.Now;

            downloadFileResponse.Result = httpResponse.Result;
            if (downloadFileResponse.Result.ResultCode != (int)Errors.Ok)
                return downloadFileResponse;

            downloadFileResponse.Result = GetGeneralResult(httpResponse.Data);
            if (downloadFileResponse.Result.ResultCode != (int)Errors.Ok)
                return downloadFileResponse;

            // The confirmation's server answer becomes the final Result without a further check
            // here, and its file data is not used.
            response = GetServerAnswer(httpResponse.Data, contract);
            downloadFileResponse.Result = response.Result;

            return downloadFileResponse;
        }

        /// <summary>
        /// Always false, so this handler never asks for the session to be marked inactive.
        /// </summary>
        public bool SetSessionInactive
        {
            get
            {
                return false;
            }
        }
    }
}
