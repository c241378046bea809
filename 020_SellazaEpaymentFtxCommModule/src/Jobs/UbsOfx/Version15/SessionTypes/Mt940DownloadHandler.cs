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
    /// The MT940 download handler.
    /// </summary>
    public class Mt940DownloadHandler : UbsBase, ISessionHandler
    {
        /// <summary>
        /// The downloader.
        /// </summary>
        private readonly Mt94XDownloader _downloader;

        /// <summary>
        /// The mt 940.
        /// </summary>
        private readonly IFileFormat _mt940;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mt940DownloadHandler"/> class.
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
        public Mt940DownloadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxSessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            // Each handler builds its own account and file managers, but both receive the same
            // session shared data, so account state set up by one handler of the session is seen
            // by the downloader here.
            var accountManager = new AccountManager(ftxIntraService, specificPlatform, ftxLogger, logType, sharedData);
            var fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
            // The file format passed to the shared downloader is the only thing besides the file
            // name that separates this handler from the MT942 one; the download steps themselves
            // are identical.
            this._mt940 = new FileFormat.Mt940();
            this._downloader = new Mt94XDownloader(ftxLogger, logType, fileManager, accountManager, sharedData);
        }

        /// <summary>
        /// Gets a value indicating whether set session inactive.
        /// </summary>
        public bool SetSessionInactive
        {
            get
            {
                // Always false: running an MT940 download never marks the session inactive, so the
                // session stays usable for later handlers whatever the result.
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
            // The download runs inside the base class's handled wrapper, so errors are logged
            // under the given method name and returned as an ExeResult rather than thrown to the
            // caller.
            var result = await this.ExecuteHandledTask(
                                       async () =>
                                           {
                                               // "AccStmts.Ofx" is the file name handed to the
                                               // downloader for end-of-day statements; changing it
                                               // must be matched by the MT942 handler keeping its
                                               // own distinct name.
                                               return await this._downloader.DownloadFileTask(logGuid, contractDetail, batchLogItem, this._mt940, "AccStmts.Ofx");
                                           },
                                       "Mt940DownloadHandler.ExecuteTask",
                                       this.FtxLogger,
                                       this.LogType);
            return result;
        }
    }
}
