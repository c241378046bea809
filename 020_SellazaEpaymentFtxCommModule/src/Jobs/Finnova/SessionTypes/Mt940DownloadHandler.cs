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
    /// MT940 download handler.
    /// </summary>
    public class Mt940DownloadHandler : Downloader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Mt940DownloadHandler" /> class.
        /// </summary>
        /// <param name="specificPlatform">Helper manager factory object.</param>
        /// <param name="ftxIntra">Internal communication contract with Ftx server component.</param>
        /// <param name="ftxLogger">Log manager factory object.</param>
        /// <param name="logType">Log type.</param>
        /// <param name="finnovaParams">Bank finnova params.</param>
        public Mt940DownloadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams) : base(specificPlatform, ftxIntra, ftxLogger, logType, finnovaParams)
        {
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
            // The window covers the configured number of days before now, e.g. 30 days on
            // 15.03.2024 gives VON_DAT 14.02.2024.
            var fromDate = (DateTime.Now.AddDays(-1 * downloadParameters.Initial940LoadDays)).ToString("dd.MM.yyyy");
            var bisDate = DateTime.Now.ToString("dd.MM.yyyy");

            return string.Format("&VON_DAT={0}&BIS_DAT={1}&KONTO={2}&WITH_OLD=0", fromDate, bisDate, accountNumber);
        }

        /// <summary>
        /// Gets the bank response.
        /// </summary>
        /// <param name="logGuid">Log guid.</param>
        /// <param name="xmlRes">Xml response.</param>
        /// <param name="sessionType">Session.</param>
        /// <param name="accountNumber">Account number.</param>
        /// <returns>Bank response. </returns>
        protected override async Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes, SessionTypeDTO sessionType, string accountNumber)
        {
            // CHECK STATUS
            var resStatus = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>");
            var errMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>");
            // The status must be a letter followed by digits, e.g. "E0005" yields 5.
            var resultCode = int.Parse(resStatus.Substring(1));

            var commResponse = new CommResponse { Result = new Result { ResultCode = resultCode, ResultDescription = errMsg } };

            if (resStatus[0] == 'I')
            {
                if (resultCode == 1002)
                {
                    // No MT940 to download
                    commResponse.Result.ResultCode = 12;
                    return commResponse;
                }

                // Unlike EDoc, the file section is used even when empty, and Replace then leaves
                // it empty.
                var fileSection = StringUtil.ExtractSubString(xmlRes, "\u003CFILE>", "\u003C/FILE>");

                // Finnova works with full account numbers, but starting with bakk-id.
                // SIX Edit director doesn't.
                // Go through every sesssion and replace :25: in XML tag with bebkid+mainetarno
                // This is a bit dirty, but should work. We need  to get bank id from the session in xml
                var oldReference = string.Format(":25:{0}", accountNumber);
                var newReference = string.Format(":25:{0}{1}", this.FinnovaParams.BankId, accountNumber);
                // Every ":25:" account tag is prefixed with the bank id, e.g. ":25:123" becomes
                // ":25:0815123" for bank id 0815.
                fileSection = fileSection.Replace(oldReference, newReference);
                commResponse.Data = fileSection;

                // Receipt is confirmed after Data is set; the confirm result is ignored.
                await this.Confirm(logGuid);
            }
            else
            {
                // These two German messages are mapped to 0 so the job treats them the same as
                // success and does not retry; every other error is raised to at least 1.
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

            return commResponse;
        }

        /// <summary>
        /// Gets the download string.
        /// </summary>
        /// <returns>Download string.</returns>
        protected override string GetDownloadString() => "FUNCTION=MT940GET";

        /// <summary>
        /// Gets the confirm string.
        /// </summary>
        /// <returns>Confirm string.</returns>
        protected override string GetConfirmString() => "FUNCTION=MT940CONFIRM";

        /// <summary>
        /// Gets the download parameters.
        /// </summary>
        /// <param name="batchLogItem">Batch Log item detail raised for job.</param>
        /// <param name="contractDetail">Contract detail.</param>
        /// <returns>Download parameters.</returns>
        protected override DownloadParameters GetDownloadParameters(BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetail)
        {
            var downloadParameters = new DownloadParameters();

            // Search for parameters passed to job for id 'mt940datatype' and attribute value 'Initial940LoadDays'
            var parameter = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "mt940datatype", "Initial940LoadDays", string.Empty);

            if (string.IsNullOrEmpty(parameter))
            {
                // A missing parameter gives the default 30-day window.
                downloadParameters.Initial940LoadDays = 30;
            }
            else
            {
                int result;
                // A value that is present but not numeric is ignored, leaving the property at its
                // default instead of 30.
                if (int.TryParse(parameter, out result))
                {
                    downloadParameters.Initial940LoadDays = result;
                }
            }

            downloadParameters.ContractNumber = contractDetail.Number;
            return downloadParameters;
        }
    }
}
