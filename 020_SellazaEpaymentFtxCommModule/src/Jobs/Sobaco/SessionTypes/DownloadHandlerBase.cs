/*
 * Gives Sobaco download session handlers a shared step that stores downloaded text for the
 * account-list file supplied at construction. SaveDownloadedContent turns the content into an
 * ExeResult whose Status tells the caller to continue, to stop because nothing arrived, or to
 * terminate. Both the file record and the target path come from AccountListResponse, so it must
 * hold AccountListFile and AccountListFileFullPath before the method runs.
 */
using System;
using ZalviRia.ServiceContracts;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.SessionTypes
{
    public abstract class DownloadHandlerBase : SobacoBaseService
    {
        #region Protected Fields
        /// <summary>
        /// Supplies the file Id used for deletion and confirmation, and the full path the content
        /// is written to.
        /// </summary>
        protected AccountListResult AccountListResponse;
        protected FileManager FileManager;
        #endregion

        #region C'tor
        protected DownloadHandlerBase(
            IFtxIntraService ftxIntraService
            , IHelperManager specificPlatform
            , IFtxLogManager ftxLogger
            , LogType logType
            , SobacoParams sobacoParams
            , AccountListResult accountListResponse
            , FileManager fileManager
            , SessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType, sobacoParams, sharedData)
        {
            AccountListResponse = accountListResponse;
            FileManager = fileManager;
        }
        #endregion

        #region Protected Methods
        protected async Task<ExeResult> SaveDownloadedContent(string logGuid, string content)
        {
            #region Set Variables
            // Starts from the success outcome, ResultCode 0 with IspContinue; each early return
            // below overrides only the fields it needs.
            var exeResult = new ExeResult { Result = { ResultCode = 0 }, Status = ExeStatus.IspContinue };

            // Null or empty content means nothing was downloaded, so the file record is removed
            // through DeleteFile and nothing is written.
            if (string.IsNullOrEmpty(content))
            {
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.DeleteFile: FileInfoDTO.Id = \"{1}\"", logGuid, AccountListResponse.AccountListFile.Id);
                await FtxIntra.DeleteFile(AccountListResponse.AccountListFile.Id);

                exeResult.Status = ExeStatus.IspNoMoreData;
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"No data\"", logGuid);

                return exeResult;
            }

            var result = await FileManager.Write2File(AccountListResponse.AccountListFileFullPath, content);
            // A false result from Write2File ends the method with ResultCode -1 and IspTerminate,
            // and confirmation is skipped.
            if (!result)
            {
                exeResult.Result.ResultCode = -1;
                exeResult.Result.ResultDescription = String.Format("LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"", logGuid, AccountListResponse.AccountListFileFullPath);
                exeResult.Status = ExeStatus.IspTerminate;

                await FtxLogger.FatalTask(LogType, String.Format("LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"", logGuid, AccountListResponse.AccountListFileFullPath));

                return exeResult;
            }
                #endregion

            #region Move downloaded string file from destination folder path to file repository
            // Pairs the same Id and path used above, so ConfirmReceivedFile acts on the file just
            // written.
            var out2FtxInfo = new CommModuleFileInfo { FileId = AccountListResponse.AccountListFile.Id, FullFilePath = AccountListResponse.AccountListFileFullPath };
            var moveFilesInfo = await FileManager.ConfirmReceivedFile(logGuid, out2FtxInfo);

            // A confirmation description is passed on as information only; it changes neither
            // ResultCode nor Status.
            if (!String.IsNullOrEmpty(moveFilesInfo.ResultDescription))
                exeResult.Result.ResultDescription = moveFilesInfo.ResultDescription;
                #endregion

            return exeResult;
        }
        
        #endregion
    }
}
