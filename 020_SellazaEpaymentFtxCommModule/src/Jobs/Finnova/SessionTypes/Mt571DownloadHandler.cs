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
    /// MT571 download handler.
    /// </summary>
    public class Mt571DownloadHandler : Downloader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Mt571DownloadHandler" /> class.
        /// </summary>
        /// <param name="specificPlatform">Helper manager factory object.</param>
        /// <param name="ftxIntraService">Internal communication contract with Ftx server component.</param>
        /// <param name="ftxLogger">Log manager factory object.</param>
        /// <param name="logType">Log type.</param>
        /// <param name="finnovaParams">Bank finnova params.</param>
        public Mt571DownloadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams) : base(specificPlatform, ftxIntraService, ftxLogger, logType, finnovaParams)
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
            // The config section is keyed per bank and contract, e.g. "ABC_12345".
            var key = string.Format("{0}_{1}", this.FinnovaParams.BankShortName, downloadParameters.ContractNumber);

            // Pick depot number  from config ini. If it does not exist, then create as '-'
            // Can be reused if ever we need to support retrieval of MT940s for multiple depots
            var depot0 = this.SpecificPlatform.ConfigManager.GetProfileValue(key, "Depot0", "-", ConfigIniFileRelativePath);

            // Without a depot, the default is written back so that the key appears in the ini file
            // for editing, and a bare "-" is returned instead of a query.
            if (depot0.Length == 1 && depot0 == "-")
            {
                this.SpecificPlatform.ConfigManager.WriteProfileValue(key, "Depot0", depot0, ConfigIniFileRelativePath);
                return depot0;
            }

            // A configured depot is sent as the DEPOT parameter, e.g. "&DEPOT=7".
            return string.Format("&DEPOT={0}", depot0);
        }

        /// <summary>
        /// Gets the bank response.
        /// </summary>
        /// <param name="logGuid">Log guid.</param>
        /// <param name="xmlRes">Xml response.</param>
        /// <param name="sessionType">Session.</param>
        /// <param name="accountNumber">Account number.</param>
        /// <returns>Bank response.</returns>
        /// <exception cref="NotSupportedException">MT571 responses are not supported.</exception>
        protected override Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes, SessionTypeDTO sessionType, string accountNumber)
        {
            // Replies cannot be processed for this type, so any download that reaches this point
            // fails with this exception.
            throw new NotSupportedException("MT571 responses are not supported.");
        }

        /// <summary>
        /// Gets the download string.
        /// </summary>
        /// <returns>Download string.</returns>
        protected override string GetDownloadString() => "FUNCTION=MT571GET";

        /// <summary>
        /// Gets the confirm string.
        /// </summary>
        /// <returns>Confirm string.</returns>
        /// <exception cref="NotSupportedException">MT571 confirmation is not supported.</exception>
        protected override string GetConfirmString()
        {
            // There is no confirm function for this type, so any call to Confirm that needs this
            // string throws.
            throw new NotSupportedException("MT571 confirmation is not supported.");
        }
    }
}
