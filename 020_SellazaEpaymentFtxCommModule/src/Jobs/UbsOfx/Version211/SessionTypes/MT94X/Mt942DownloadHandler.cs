/*
 * Runs a download session for a second statement format in the same way as its Mt940 counterpart.
 * An account manager and a file manager are passed with the account list into an Mt94XDownloader.
 * ExecuteTask gives that downloader the Mt942 format object and the fixed name "AccVM.Ofx" in
 * place of the Mt940 values. The call goes through ExecuteHandledTask with its own label string
 * and logger.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CommModule.Common.IO;
    using CommModule.Contracts.BankProtocols;
    using CommModule.Contracts.BankProtocols.UbsOfx;
    using CommModule.Contracts.BankProtocols.UbsOfx.Version211;
    using CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
    using CommModule.Contracts.Common.IO;
    using CommModule.Jobs.UbsOfx.Version211.SessionTypes.FileFormat;
    using DataContracts;
    using InternalContracts;
    using ZalviRia.ServiceContracts;

    public class Mt942DownloadHandler : UbsBase, ISessionHandler
    {
        private readonly Mt94XDownloader _downloader;
        private readonly IFileFormat _mt942;

        public Mt942DownloadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxParams ubsOfxParams, SessionSharedData sharedData, string contractNumber, List<AccountInfo> accounts) 
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            // The account manager is bound to this contract number and the shared session data
            // supplied by the caller.
            var accountManager = new AccountManager(ftxIntraService, specificPlatform, ftxLogger, logType, contractNumber, sharedData, ubsOfxParams);
            var fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
            _mt942 = new Mt942();
            _downloader = new Mt94XDownloader(ftxLogger, logType, fileManager, accountManager, accounts);
        }

        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // The label string passed here is what identifies this handler to ExecuteHandledTask.
            return await ExecuteHandledTask(async () => await _downloader.DownloadFileTask(logGuid, contractDetail, batchLogItem, _mt942, "AccVM.Ofx"), "Mt942DownloadHendler.ExecuteTask", FtxLogger, LogType);
        }

        public bool SetSessionInactive
        {
            // Constant false, whatever the download outcome.
            get { return false; }
        }
    }
}
