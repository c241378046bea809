/*
 * Downloads one batch of content from the bank session, writes it to a newly created local file
 * and confirms that file, turning each stage's outcome into an ExeResult status. Failures stop the
 * run at the first stage that fails: an empty response is fatal, a nonzero bank code ends the
 * session, and a failed write terminates it.
 */
using System;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using Sellaza.Epayment.Common.DataContracts;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
    public class CommonDownloadHandler : Downloader, ISessionHandler
    {
        public CommonDownloadHandler(
            IHelperManager specificPlatform
            , IFtxIntraService ftxIntra
            , IFtxLogManager ftxLogger
            , LogType logType
            , SellazaEbankingParams ebankingParams)
            : base(specificPlatform, ftxIntra, ftxLogger, logType, ebankingParams)
        {
        }


        public string TransactionId { get; set; }


        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            const string TAG = nameof(ExecuteTask);
            var result = new ExeResult();
            Result handlerResult;
            // The response must carry both a Result and Data, because Data is written out
            // unchanged once the code is zero.
            var commResponse = await DownloadTask(logGuid, batchLogItem.Type, false, null);

            // A missing response or a missing Result is reported with code 99 and treated as
            // fatal.
            if (commResponse?.Result == null)
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Message = \"Unespected result in CommonSessionType.DownloadFileTask\"";
                result.Status = ExeStatus.IspFatalError;
                return result;
            }

            result.Result.ResultCode = commResponse.Result.ResultCode;
            result.Result.ResultDescription = commResponse.Result.ResultDescription;

            // Code 5000 marks the normal end of available data, so it maps to IspNoMoreData; any
            // other nonzero code is fatal.
            if (commResponse.Result.ResultCode != 0)
            {
                result.Status = (commResponse.Result.ResultCode == 5000
                        ? ExeStatus.IspNoMoreData
                        : ExeStatus.IspFatalError);

                return result;
            }

            // The file is created only after a successful download, so failed sessions leave no
            // empty file behind.
            var commModuleFileInfo = await FileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

            if (await FileManager.AppendLineTask(commModuleFileInfo.FullFilePath, commResponse.Data) == false)
            {
                // A failed append gives code 1097 and IspTerminate, so no confirmation is sent for
                // a file that was not written.
                result.Result.ResultCode = 1097;
                result.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Cannot write in FullFilePath = \"{commModuleFileInfo.FullFilePath}\"";
                result.Status = ExeStatus.IspTerminate;
                return result;
            }

            handlerResult = await FileManager.ConfirmReceivedFile(logGuid, commModuleFileInfo);

            // Text from the confirmation is joined to the bank's description with "; ", for
            // example "OK; confirmed"; its result code is not checked.
            if (!string.IsNullOrEmpty(handlerResult.ResultDescription))
            {
                result.Result.ResultDescription = $"{result.Result.ResultDescription}; {handlerResult.ResultDescription}";
            }
            // The status is set to IspContinue without inspecting the confirmation's result code.
            result.Status = ExeStatus.IspContinue;

            return result;
        }
    }
}
