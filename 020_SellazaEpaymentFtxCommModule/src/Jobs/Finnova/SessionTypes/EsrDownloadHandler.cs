namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using System;
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts;

    /// <summary>
    /// ESR download handler.
    /// </summary>
    public class EsrDownloadHandler : Downloader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EsrDownloadHandler" /> class.
        /// </summary>
        /// <param name="specificPlatform">Helper manager factory object.</param>
        /// <param name="ftxIntraService">Internal communication contract with Ftx server component.</param>
        /// <param name="ftxLogger">Log manager factory object.</param>
        /// <param name="logType">Log type.</param>
        /// <param name="finnovaParams">Bank finnova params.</param>
        public EsrDownloadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams) : base(specificPlatform, ftxIntraService, ftxLogger, logType, finnovaParams)
        {
        }

        /// <summary>
        /// Gets the download parameters.
        /// </summary>
        /// <param name="batchLogItem">Batch Log item detail raised for job.</param>
        /// <param name="contractDetail">Contract detail.</param>
        /// <returns>Download parameters.</returns>
        protected override DownloadParameters GetDownloadParameters(BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetail)
        {
            return new DownloadParameters { ContractNumber = contractDetail.Number };
        }

        /// <summary>
        /// Gets the query string.
        /// </summary>
        /// <param name="useDownloadParameters">Flag to indicate to use download parameters or not.</param>
        /// <param name="downloadParameters">Download parameters.</param>
        /// <param name="accountNumber">Account number.</param>
        /// <returns>Query string.</returns>
        protected override string GetQueryString(bool useDownloadParameters, DownloadParameters downloadParameters, string accountNumber)
        {
            // By default the cutoff is yesterday, taken from the local clock.
            var toDate = DateTime.Now.Add(TimeSpan.FromDays(-1));

            if (!string.IsNullOrEmpty(FinnovaParams.StartDate))
            {
                // A configured StartDate replaces the default cutoff and is parsed with the
                // current culture, so its format must match the machine's culture or Parse throws.
                toDate = DateTime.Parse(FinnovaParams.StartDate);
            }    

            // The ACCOUNT/WITH_OLD=on form is used only when an account is given and WithOld is
            // set; otherwise KONTO is sent, which formats as empty for a null account.
            if (accountNumber != null && FinnovaParams.WithOld)
            {
                return string.Format("&BIS_DAT={0}&ACCOUNT={1}&WITH_OLD=on", toDate.ToString("dd.MM.yyyy"), accountNumber);
            }
            
            return string.Format("&BIS_DAT={0}&KONTO={1}", toDate.ToString("dd.MM.yyyy"), accountNumber);
        }

        /// <summary>
        /// Gets the bank response.
        /// </summary>
        /// <param name="logGuid">Log guid.</param>
        /// <param name="xmlRes">Xml response.</param>
        /// <param name="sessionType">Session.</param>
        /// <param name="accountNumber">Account number.</param>
        /// <returns>Bank response.</returns>
        protected override async Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes, SessionTypeDTO sessionType, string accountNumber)
        {
            // If no new ESR exists, an info message is given and the status is I1002.
            var resStatus = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>");
            var errMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>");

            // An empty or single-character STATUS makes this parse throw; "I1002" yields 1002.
            var resultCode = int.Parse(resStatus.Substring(1));

            var downloadResponse = new CommResponse { Result = new Result { ResultCode = resultCode, ResultDescription = errMsg } };

            if (resStatus[0] == 'I')
            {
                // Transaction was successful.
                if (resultCode == 1002)
                {
                    // No ESR to download
                    downloadResponse.Result.ResultCode = 12;
                    // For the no-data case the description is taken from INFO_MSG instead of
                    // ERR_MSG, because the bank reports it as information.
                    downloadResponse.Result.ResultDescription = StringUtil.ExtractSubString(xmlRes, "<INFO_MSG>", "</INFO_MSG>");
                    return downloadResponse;
                }

                var fileSection = StringUtil.ExtractSubString(xmlRes, "\u003CFILE>", "\u003C/FILE>");
                // A success status with an empty FILE section is reported as code 12, meaning no
                // data, and is not confirmed.
                if (string.IsNullOrWhiteSpace(fileSection))
                {
                    // FinnovaQuickFix : Concurrency issue fix
                    downloadResponse.Result.ResultCode = 12;
                }
                else
                {
                    // Confirm is blocked on inside Task.Run so its result code and description
                    // replace the download's own result.
                    await Task.Run(() =>
                    {
                        var result = Confirm(logGuid).Result;
                        downloadResponse.Result.ResultCode = result.Result.ResultCode;
                        downloadResponse.Result.ResultDescription = result.Result.ResultDescription;
                    });

                    // Data is handed on only when confirmation returned 0, so an unconfirmed file
                    // is never passed on for processing.
                    if (downloadResponse.Result.ResultCode == 0)
                    {
                        downloadResponse.Data = fileSection;
                    }
                }

                fileSection = null;
            }
            else
            {
                // An 'E' status whose message contains "keine berechtigung" in any case is mapped
                // to 12 (no data) rather than kept as an error.
                if (resStatus[0] == 'E' && errMsg.ToLower().Contains("keine berechtigung"))
                {
                    // FinnovaQuickFix : Concurrency issue fix
                    downloadResponse.Result.ResultCode = 12;
                }
            }

            return downloadResponse;
        }

        /// <summary>
        /// Gets the download string.
        /// </summary>
        /// <returns>Download string.</returns>
        protected override string GetDownloadString() => "FUNCTION=ESRGET";

        /// <summary>
        /// Gets the confirm string.
        /// </summary>
        /// <returns>Confirm string.</returns>
        protected override string GetConfirmString() => "FUNCTION=ESRCONFIRM";
    }
}
