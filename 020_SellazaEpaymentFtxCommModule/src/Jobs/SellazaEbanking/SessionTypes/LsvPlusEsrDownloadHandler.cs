/*
 * Downloads LSV+ ESR data from the bank and stores it as a local file. ExecuteTask runs the
 * inherited DownloadTask with a fixed session type and copies the bank result into an ExeResult.
 * Only on success does it pass the data through SetCRLF, write it to a file created by FileManager
 * and confirm that file.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
    public class LsvPlusEsrDownloadHandler : Downloader, ISessionHandler
    {
        public LsvPlusEsrDownloadHandler(IHelperManager specificPlatform
                , IFtxIntraService ftxIntra
                , IFtxLogManager ftxLogger
                , LogType logType
                , SellazaEbankingParams ebankingParams)
            : base(specificPlatform, ftxIntra, ftxLogger, logType, ebankingParams)
        {
        }


        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            ExeResult exeResult = new ExeResult();

            // The session type is always InLsvPlusEsr whatever the batch item holds, and no
            // override parameters are read, so no caller-set date range is used.
            CommResponse commResponse = await DownloadTask(logGuid, SessionTypeDTO.InLsvPlusEsr, false, null);
            // Without a response or Result there is no bank code to copy, so the outcome is fatal
            // and the description carries the log GUID.
            if (commResponse == null || commResponse.Result == null)
            {
                exeResult.Result.ResultCode = FtxResultCode.FatalError;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Message = \"Unespected result in LsvPlusEsrDownloadHandler.ExecuteTask\"", logGuid);
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

            exeResult.Result.ResultCode = commResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = commResponse.Result.ResultDescription;
            if (commResponse.Result.ResultCode != FtxResultCode.Success)
            {
                // When the bank finds no matching transaction, its code is still returned but
                // processing continues; any other failure is fatal.
                if (commResponse.Result.ResultCode == FtxResultCode.TransactionNotFoundOnBank)
                {
                    exeResult.Status = ExeStatus.IspContinue; //Don't stop!
                }
                else
                {
                    exeResult.Status = ExeStatus.IspFatalError;
                }
                return exeResult;
            }

            commResponse.Data = this.SetCRLF(commResponse.Data);

            CommModuleFileInfo cmFileInfo = await this.FileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            bool opened = await this.FileManager.AppendLineTask(cmFileInfo.FullFilePath, commResponse.Data);
            // A failed write gives IspTerminate with the file path in the description, and the
            // file is not confirmed.
            if (!opened)
            {
                exeResult.Result.ResultCode = FtxResultCode.CannotWriteLocalFile;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\""
                                                       , logGuid
                                                       , cmFileInfo.FullFilePath
                                                       );
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }

            // The confirmation's result code is not used; its description, if any, is appended
            // after "; " and Status is IspContinue.
            var result = await this.FileManager.ConfirmReceivedFile(logGuid, cmFileInfo);
            if (!string.IsNullOrEmpty(result.ResultDescription))
                exeResult.Result.ResultDescription += "; " + result.ResultDescription;

            exeResult.Status = ExeStatus.IspContinue;
            return exeResult;
        }

        public string TransactionId { get; set; }
    }
}
