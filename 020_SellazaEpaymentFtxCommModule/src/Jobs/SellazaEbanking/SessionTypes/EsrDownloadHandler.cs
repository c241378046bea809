/*
 * Downloads ESR data from the bank for one batch item and stores it as a local file. ExecuteTask
 * first calls GetEsrDownloadParameter for optional settings from a local config file and passes
 * them to the inherited DownloadTask. It then copies the bank result into an ExeResult whose
 * Status is continue, terminate or fatal. Only a successful download reaches the file steps:
 * SetCRLF, writing to a file created by FileManager, and confirming that file.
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
    public class EsrDownloadHandler : Downloader, ISessionHandler
    {
        public EsrDownloadHandler(IHelperManager specificPlatform
                , IFtxIntraService ftxIntra
                , IFtxLogManager ftxLogger
                , LogType logType
                , SellazaEbankingParams ebankingParams)
            : base(specificPlatform, ftxIntra, ftxLogger, logType, ebankingParams)
        {
        }


        /// <summary>
        /// Every return path fills ResultCode, ResultDescription and Status; only the success path
        /// creates a file, so a failed download leaves nothing on disk.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            ExeResult exeResult = new ExeResult();

            // A null parameter means overriding is off; esrDownload is true only when the config
            // supplied a parameter, and both go to DownloadTask together.
            DownloadParameter downloadParameter = this.GetEsrDownloadParameter();
            bool esrDownload = (downloadParameter != null);

            // The session type comes from the batch item rather than being fixed.
            CommResponse commResponse = await DownloadTask(logGuid, batchLogItem.Type, esrDownload, downloadParameter);
            // Without a response or Result there is no bank code to copy, so the outcome is fatal
            // and the description carries the log GUID.
            if (commResponse == null || commResponse.Result == null)
            {
                exeResult.Result.ResultCode = FtxResultCode.FatalError;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Message = \"Unespected result in EsrDownloadHandler.ExecuteTask\"", logGuid);
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

            exeResult.Result.ResultCode = commResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = commResponse.Result.ResultDescription;
            if (commResponse.Result.ResultCode != FtxResultCode.Success)
            {
                // When the bank finds no matching transaction, its code and text are still passed
                // back but Status lets processing go on; every other non-success code is fatal.
                if (commResponse.Result.ResultCode == FtxResultCode.TransactionNotFoundOnBank)
                {
                    exeResult.Status = ExeStatus.IspContinue;//Don't stop!
                }
                else
                {
                    exeResult.Status = ExeStatus.IspFatalError;
                }
                return exeResult;
            }

            // The file receives the output of the inherited SetCRLF, not the raw bank data.
            commResponse.Data = this.SetCRLF(commResponse.Data);

            CommModuleFileInfo cmFileInfo = await this.FileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            bool opened = await this.FileManager.AppendLineTask(cmFileInfo.FullFilePath, commResponse.Data);
            // A failed write ends with CannotWriteLocalFile and IspTerminate rather than a fatal
            // status; the description names the path and the file is not confirmed.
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

            // Only the confirmation's description is used: when non-empty it is appended after ";
            // " to the bank's description, and Status is IspContinue whatever its result code is.
            var result = await this.FileManager.ConfirmReceivedFile(logGuid, cmFileInfo);
            if (!string.IsNullOrEmpty(result.ResultDescription))
                exeResult.Result.ResultDescription += "; " + result.ResultDescription;

            exeResult.Status = ExeStatus.IspContinue;
            return exeResult;
        }


        //---------------------------------------------------------------------
        //                        PRIVATE MEMBERS
        //---------------------------------------------------------------------
        private DownloadParameter GetEsrDownloadParameter()
        {
            DownloadParameter downloadParameter = null;
            // Overriding stays off unless OverwriteParameters in section Melbetra of
            // .\isclnt.config.txt is set; when the key is absent, the default "N" leads to a null
            // return.
            string overwriteParameters = this.SpecificPlatform.ConfigManager.GetProfileValue("Melbetra"
                                                                                      , "OverwriteParameters"
                                                                                      , "N"
                                                                                      , ".\\isclnt.config.txt"
                                                                                      );

            // The check ignores case, so "y" and "Y" both turn overriding on; any other value,
            // such as "yes", leaves it off.
            if (overwriteParameters.ToUpper() == "Y")
            {
                downloadParameter = new DownloadParameter();
                // Each value has its own default: the data type falls back to "newESR" and both
                // dates to empty strings.
                downloadParameter.TypeValue = this.SpecificPlatform.ConfigManager.GetProfileValue("Melbetra"
                                                                                    , "ESRDataType"
                                                                                    , "newESR"
                                                                                    , ".\\isclnt.config.txt"
                                                                                    );

                downloadParameter.StartDate = this.SpecificPlatform.ConfigManager.GetProfileValue("Melbetra"
                                                                                      , "ESRStartDate"
                                                                                      , string.Empty
                                                                                      , ".\\isclnt.config.txt"
                                                                                      );

                downloadParameter.EndDate = this.SpecificPlatform.ConfigManager.GetProfileValue("Melbetra"
                                                                                  , "ESREndData"
                                                                                  , string.Empty
                                                                                  , ".\\isclnt.config.txt"
                                                                                  );

                // The date range is flagged as used whenever overriding is on, even if both dates
                // were left empty.
                downloadParameter.UseStartEndDate = true;
            }
            return downloadParameter;
        }

        public string TransactionId { get; set; }
    }
}
