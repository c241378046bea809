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
    using System.Text;
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts;

    /// <summary>
    /// EDoc download handler.
    /// </summary>
    public class EDocDownloadHandler : Downloader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EDocDownloadHandler" /> class.
        /// </summary>
        /// <param name="specificPlatform">Helper manager factory object.</param>
        /// <param name="ftxIntraService">Internal communication contract with Ftx server component.</param>
        /// <param name="ftxLogger">Log manager factory object.</param>
        /// <param name="logType">Log type.</param>
        /// <param name="finnovaParams">Bank finnova params.</param>
        public EDocDownloadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams) : base(specificPlatform, ftxIntraService, ftxLogger, logType, finnovaParams)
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
            // EDoc does not need anything normally.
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
            // Download the EDocs of the last 30 days
            var fromDate = (DateTime.Now).AddDays(-30).ToString("dd.MM.yyyy");
            // The window runs from 30 days before now up to today, both formatted as dd.MM.yyyy,
            // so on 15.03.2024 the query asks for 14.02.2024 to 15.03.2024.
            var bisDate = DateTime.Now.ToString("dd.MM.yyyy");

            // WITH_OLD=0 is always sent here, so only the dated window is requested regardless of
            // the WithOld setting.
            return string.Format("&VON_DAT={0}&BIS_DAT={1}&KONTO={2}&WITH_OLD=0", fromDate, bisDate, accountNumber);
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
            // CHECK STATUS
            var resStatus = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>");
            var errMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>");
            // The status is a one-letter class followed by a number, e.g. "I1002" gives 1002; an
            // empty or non-numeric status makes int.Parse or the indexing throw before any mapping
            // happens.
            var resultCode = int.Parse(resStatus.Substring(1));
            var commResponse = new CommResponse { Result = new Result { ResultCode = resultCode, ResultDescription = errMsg } };

            // Only an 'I' status counts as success; every other leading letter falls into the
            // error mapping below.
            if (resStatus[0] == 'I')
            {
                // Transaction was successful.
                if (resultCode == 1002)
                {
                    // No edoc to download
                    commResponse.Result.ResultCode = 12;
                    // Status I1002 means nothing to download, so it returns code 12 without
                    // confirming, because there is nothing to acknowledge.
                    return commResponse;
                }

                var fileSection = StringUtil.ExtractSubString(xmlRes, "\u003CFILE>", "\u003C/FILE>");
                var fileDelivered = string.IsNullOrWhiteSpace(fileSection);
                if (!string.IsNullOrWhiteSpace(fileSection)) // Add FILENAME to DATA
                {
                    // FILENAME is read from the whole reply, not from inside the FILE section, and
                    // is prepended so the consumer receives the name next to the content.
                    var fileName = StringUtil.ExtractSubString(xmlRes, "<FILENAME>", "</FILENAME>");
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        var bankResponseBuilder = new StringBuilder();
                        bankResponseBuilder.Append("<FILENAME>");
                        bankResponseBuilder.Append(fileName);
                        bankResponseBuilder.Append("</FILENAME>\u003CFILE>");
                        bankResponseBuilder.Append(fileSection); // NAME and CONTENT
                        bankResponseBuilder.Append("\u003C/FILE>");
                        // Data stays null when either the FILE section or the file name is blank;
                        // a FILE section without a file name is not confirmed below.
                        commResponse.Data = bankResponseBuilder.ToString();
                        fileDelivered = true;
                    }
                }

                // Confirmation happens after Data is built and its result is not looked at, so a
                // failed confirm leaves the success code in place.
                if (fileDelivered)
                {
                    await Confirm(logGuid);
                }
            }
            else
            {
                // Both German fragments must be present; an account-number rejection maps to 0 so
                // the job treats it the same as success and does not retry.
                if (errMsg.IndexOf("Die Kontonummer") >= 0 && errMsg.IndexOf("ist ungültig") >= 0)
                {
                    // Invalid account number. Huge error codes got error code 0.
                    commResponse.Result.ResultCode = 0;
                }
                else if (errMsg == "Die gewählte Funktion ist für diese Kontoart nicht zugelassen.")
                {
                    // Invalid function for this account type. Huge error codes got error code 0.
                    commResponse.Result.ResultCode = 0;
                }
                else
                {
                    // Min value will be 1.
                    commResponse.Result.ResultCode = Math.Max(1, resultCode);
                }
            }

            // On the error branch any bank code of 0 or below is raised to 1, so a failure never
            // reports 0 unless it is one of the two mapped messages.
            return commResponse;
        }

        /// <summary>
        /// Gets the download string.
        /// </summary>
        /// <returns>Download string.</returns>
        protected override string GetDownloadString() => "FUNCTION=EDOCGET";

        /// <summary>
        /// Gets the confirm string.
        /// </summary>
        /// <returns>Confirm string.</returns>
        protected override string GetConfirmString() => "FUNCTION=EDOCCONFIRM";
    }
}
