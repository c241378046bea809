/*
 * Runs one MT940 statement download job and turns its outcome into an ExeResult. Download
 * parameters are read from the batch item's XML parameter, passed to the inherited DownloadTask,
 * and the response's result code decides whether the job continues, terminates or fails fatally.
 * Only a zero code leads to writing the downloaded data into a file created by FileManager and
 * confirming that file as received. Each failing step sets its own result code and status and
 * returns at once, so later steps never run.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading.Tasks;

    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;

    using ZalviRia.ServiceContracts;

    /// <summary>
    /// Handles MT940 statements download request.
    /// Classname = Mt940DownloadHandler
    /// </summary>
    public class Mt940DownloadHandler : Downloader, ISessionHandler
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Mt940DownloadHandler"/> class.
        /// </summary>
        /// <param name="specificPlatform">
        /// Specific Platform
        /// </param>
        /// <param name="ftxIntra">
        /// FTX Intra
        /// </param>
        /// <param name="ftxLogger">Ftx File Logger</param>
        /// <param name="logType">Structured log type</param>
        /// <param name="ebankingParams">
        /// E-banking parameters
        /// </param>
        public Mt940DownloadHandler(
            IHelperManager specificPlatform,
            IFtxIntraService ftxIntra,
            IFtxLogManager ftxLogger,
            LogType logType,
            SellazaEbankingParams ebankingParams)
            : base(specificPlatform, ftxIntra, ftxLogger, logType, ebankingParams)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets TransactionId.
        /// </summary>
        public string TransactionId { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Execute Task
        /// </summary>
        /// <param name="logGuid">
        /// LogGuid
        /// </param>
        /// <param name="contractDetail">
        /// Contract Detail
        /// </param>
        /// <param name="batchLogItem">
        /// Batch Log Item
        /// </param>
        /// <returns>
        /// Execute Result
        /// </returns>
        public async Task<ExeResult> ExecuteTask(
            string logGuid,
            ContractDetailDTO contractDetail,
            BatchLogItemDTO batchLogItem)
        {
            var exeResult = new ExeResult();
            // The parameters are built before the download because DownloadTask needs the type
            // value and optional date range.
            var mt940DownloadParameter = this.GetMt940DownloadParameter(batchLogItem);
            var downloadResponse = await this.DownloadTask(
                                       logGuid,
                                       batchLogItem.Type,
                                       true,
                                       mt940DownloadParameter);
            // This check must come before any use of downloadResponse.Result below; a missing
            // response or result is reported as code 99 with a fatal status.
            if (downloadResponse == null || downloadResponse.Result == null)
            {
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = string.Format(
                    @"LogGuid = ""{0}"" Message = ""DownloadResponse is NULL in Mt940DownloadHandler.ExecuteTask""",
                    logGuid);
                exeResult.Status = ExeStatus.IspFatalError;

                return exeResult;
            }

            // The bank's code and description are copied first so a later confirmation message can
            // be appended to this description.
            exeResult.Result.ResultCode = downloadResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = downloadResponse.Result.ResultDescription;

            if (downloadResponse.Result.ResultCode != 0)
            {
                // A nonzero code ends the job without writing a file; 5000 still lets the batch
                // continue, while any other code, such as 1, terminates it.
                exeResult.Status = (downloadResponse.Result.ResultCode == 5000)
                                       ? ExeStatus.IspContinue
                                       : ExeStatus.IspTerminate;
                return exeResult;
            }

            // The target file is created only after a zero result code.
            var cmFileInfo = await
                             this.FileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            var appendStatus =
                await this.FileManager.AppendLineTask(cmFileInfo.FullFilePath, downloadResponse.Data);
            // If the append fails, the job returns code 1097 and terminates; the file has been
            // created but is not confirmed.
            if (!appendStatus)
            {
                exeResult.Result.ResultCode = 1097;
                exeResult.Result.ResultDescription = string.Format(
                    @"LogGuid = ""{0}"" Cannot write in FullFilePath = ""{1}""",
                    logGuid,
                    cmFileInfo.FullFilePath);
                exeResult.Status = ExeStatus.IspTerminate;

                return exeResult;
            }

            var returnResult = await
                               this.FileManager.ConfirmReceivedFile(logGuid, cmFileInfo);

            // Only the confirmation's description is used, joined with "; ", so the result code
            // from the download stays in place and the status is set to continue either way.
            if (!string.IsNullOrEmpty(returnResult.ResultDescription))
            {
                exeResult.Result.ResultDescription += "; " + returnResult.ResultDescription;
            }

            exeResult.Status = ExeStatus.IspContinue;

            return exeResult;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get MT940 Download Parameters
        /// </summary>
        /// <param name="batchLogItem">
        /// Batch Log Item
        /// </param>
        /// <returns>
        /// Download Parameter
        /// </returns>
        private DownloadParameter GetMt940DownloadParameter(BatchLogItemDTO batchLogItem)
        {
            var result = new DownloadParameter { UseStartEndDate = false, StartDate = string.Empty, EndDate = string.Empty };
            // If the attribute is missing, the type defaults to "new".
            result.TypeValue = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "mt940datatype", "value", "new");

            // The comparison is case-sensitive, so a value such as "ALL" or "NEW" becomes "new";
            // no dates are read and the range stays off.
            if (result.TypeValue != "all" && result.TypeValue != "old")
            {
                result.TypeValue = "new";
                return result;
            }

            // Dates are read only for "all" and "old".
            result.StartDate = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "mt940datatype", "startdate", string.Empty);
            result.EndDate = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "mt940datatype", "enddate", string.Empty);

            // If either date is missing, the range is turned off, but any date string that was
            // read stays in StartDate or EndDate.
            if (string.IsNullOrEmpty(result.StartDate) || string.IsNullOrEmpty(result.EndDate))
            {
                result.UseStartEndDate = false;
                return result;
            }

            DateTime date;
            // The start date must match dd.MM.yyyy exactly and fall in a year from 2000 to 2050.
            // For example, "31.12.2023" passes, while "1.1.2023" or "2023-12-31" turns the range
            // off.
            if (!DateTime.TryParseExact(result.StartDate, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                (date.Year < 2000) || (date.Year > 2050))
            {
                result.UseStartEndDate = false;
                return result;
            }

            // The end date gets the same check, but it is not compared with the start date, so an
            // end before the start is still accepted.
            if (!DateTime.TryParseExact(result.EndDate, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                (date.Year < 2000) || (date.Year > 2050))
            {
                result.UseStartEndDate = false;
                return result;
            }

            // The range is enabled only when both dates passed the checks above.
            result.UseStartEndDate = true;
            return result;
        }

        #endregion
    }
}
