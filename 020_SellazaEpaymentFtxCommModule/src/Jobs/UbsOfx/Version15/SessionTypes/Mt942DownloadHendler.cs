namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes
{
    using System.Threading.Tasks;

    using Sellaza.Epayment.Ftx.CommModule.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.FileFormat;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes.FileFormat;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using Sellaza.Epayment.Ftx.ServiceContracts;

    using ZalviRia.ServiceContracts;

    /// <summary>
    /// The mt 942 download handler.
    /// </summary>
    public class Mt942DownloadHendler : UbsBase, ISessionHandler
    {
        /// <summary>
        /// The downloader.
        /// </summary>
        private readonly Mt94XDownloader _downloader;

        /// <summary>
        /// The mt 942.
        /// </summary>
        private readonly IFileFormat _mt942;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mt942DownloadHendler"/> class.
        /// </summary>
        /// <param name="ftxIntraService">
        /// The ftx intra service.
        /// </param>
        /// <param name="specificPlatform">
        /// The specific platform.
        /// </param>
        /// <param name="ftxLogger">
        /// The ftx logger.
        /// </param>
        /// <param name="logType">
        /// The log type.
        /// </param>
        /// <param name="sharedData">
        /// The shared data.
        /// </param>
        public Mt942DownloadHendler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxSessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            // Both managers are built per handler instance, while the shared data object comes
            // from the session, so accounts prepared earlier in the same session are reused here.
            var accountManager = new AccountManager(ftxIntraService, specificPlatform, ftxLogger, logType, sharedData);
            var fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
            // Apart from the file name below, this format object is what makes the shared
            // downloader fetch intraday statements instead of end-of-day ones.
            this._mt942 = new FileFormat.Mt942();
            this._downloader = new Mt94XDownloader(ftxLogger, logType, fileManager, accountManager, sharedData);
        }

        /// <summary>
        /// Gets a value indicating whether set session inactive.
        /// </summary>
        public bool SetSessionInactive
        {
            get
            {
                // Always false: an intraday download never ends the session, so other handlers of
                // the same session can still run after it, even after a failure.
                return false;
            }
        }

        /// <summary>
        /// The execute task.
        /// </summary>
        /// <param name="logGuid">
        /// The log guid.
        /// </param>
        /// <param name="contractDetail">
        /// The contract detail.
        /// </param>
        /// <param name="batchLogItem">
        /// The batch log item.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // Failures inside the lambda are caught and logged by the base wrapper and come back
            // as an ExeResult; the label keeps the class name's spelling so log entries match it.
            var result = await this.ExecuteHandledTask(
                                       async () =>
                                           {
                                               // "AccVM.Ofx" is the file name given to the
                                               // downloader for intraday statements; it must stay
                                               // distinct from "AccStmts.Ofx" used by the MT940
                                               // handler.
                                               return await this._downloader.DownloadFileTask(logGuid, contractDetail, batchLogItem, this._mt942, "AccVM.Ofx");
                                           },
                                       "Mt942DownloadHendler.ExecuteTask",
                                       this.FtxLogger,
                                       this.LogType);
            return result;
        }
    }
}
