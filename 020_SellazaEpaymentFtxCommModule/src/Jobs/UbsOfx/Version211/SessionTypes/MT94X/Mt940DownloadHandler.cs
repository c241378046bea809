/*
 * Runs a download session for one statement format by combining pieces built in the constructor.
 * An account manager, given the contract number, shared session data and protocol parameters, and
 * a file manager are passed with the account list into an Mt94XDownloader. ExecuteTask gives that
 * downloader the request arguments, the Mt940 format object and the fixed name "AccStmts.Ofx". The
 * call goes through the base class's ExecuteHandledTask together with a label and the logger.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X
{
    using System;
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

    public class Mt940DownloadHandler : UbsBase, ISessionHandler
    {
        private readonly Mt94XDownloader _downloader;
        private readonly IFileFormat _mt940;

        public Mt940DownloadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxParams ubsOfxParams, SessionSharedData sharedData, string contractNumber, List<AccountInfo> accounts)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {   
            // Each handler instance gets its own account and file managers; only sharedData can
            // link it to other handlers of the same session.
            var accountManager = new AccountManager(ftxIntraService, specificPlatform, ftxLogger, logType, contractNumber, sharedData, ubsOfxParams);
            var fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
            _mt940 = new Mt940();
            _downloader = new Mt94XDownloader(ftxLogger, logType, fileManager, accountManager, accounts);
        }

        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // The lambda delays the download until ExecuteHandledTask invokes it.
            return await ExecuteHandledTask(async () => await _downloader.DownloadFileTask(logGuid, contractDetail, batchLogItem, _mt940, "AccStmts.Ofx"),  "Mt940DownloadHandler.ExecuteTask", FtxLogger, LogType);
        }

        public bool SetSessionInactive
        {
            // Returns false for every call, with no dependence on the task's result.
            get { return false; }
        }
    }
}
