/*
 * Runs the login, logout and login-required checks for one contract by passing them to a login
 * helper, and adds logging and saving of contract and session data around the login. SetData must
 * run before ExecLogin, IsLoginRequiredTask or ExecLogout, because the helper is only created
 * there. ExecLogin hands the contract's password and contract to the helper, stores any new
 * password it returns and saves sessions when the status is IspContinue.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.Login;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking
{
    public class SellazaEBankingEMatrixJob : SellazaEBankingBaseJob
    {
        #region Declarations

        private readonly SellazaEBankingEMatrixContractDTO _contract;
        /// <summary>
        /// Stays null until SetData assigns it, so every member that uses it depends on SetData
        /// having run.
        /// </summary>
        private          SellazaLoginCode _loginMng;

        #endregion

        #region Ctor
        public SellazaEBankingEMatrixJob(IHelperManager specificPlatform, SellazaEBankingEMatrixContractDTO c) : base(specificPlatform)
        {
            _contract = c;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Always reports RunAttended, whatever the contract's state.
        /// </summary>
        public override ExecStateDTO UserInteractionRequired => ExecStateDTO.RunAttended;

        #endregion

        #region Public Methods

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger,
            BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto,
            string languageCode,
            LogType logType)
        {
           
            // Important!!! Must call base first
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode,
                logType)
                .ConfigureAwait(false);

            // Built after the base call so that SpecificPlatform, FtxIntraService and
            // SellazaEbankingParams already hold the values base.SetData set.
            _loginMng = new SellazaLoginCode(SpecificPlatform, FtxIntraService, ftxLogger, logType, languageCode,
                GetSwCode(), GetSwVersion(), SellazaEbankingParams);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh GUID per call lets the entry, save and exit log lines of one login be
            // matched up.
            var guidStr = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Entered SellazaEBankingEMatrixJob.ExecLogin: BatchLogDTO.Id = \"{1}\" SellazaEBankingEMatrixContractDTO.Number = \"{2}\"",
                guidStr, BatchLogDto.Id, _contract.Contract.Number).ConfigureAwait(false);

            BatchLogItemDto = item;

            var loginRslt = await _loginMng.LoginTask(guidStr, _contract.Password, _contract.Contract, BatchLogDto)
                .ConfigureAwait(false);

            // The contract is saved only when the helper returns a non-empty new password; null or
            // empty keeps the stored password untouched.
            if (!string.IsNullOrEmpty(loginRslt.NewPassword))
            {
                _contract.Password = loginRslt.NewPassword;

                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", guidStr)
                    .ConfigureAwait(false);

                await FtxIntraService.SaveContract(_contract).ConfigureAwait(false);
            }

            // Sessions are saved for the contract's bank only on IspContinue; any other status is
            // returned without saving them.
            if (loginRslt.ExeResult.Status == ExeStatus.IspContinue)
            {
                await SaveSellazaEBankingSessions(guidStr, _contract.Contract.BankId).ConfigureAwait(false);
            }

            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Exit SellazaEBankingEMatrixJob.ExecLogin:  ExeStatus = \"{1}\"",
                guidStr, loginRslt.ExeResult.Status).ConfigureAwait(false);

            // The helper's result is passed back unchanged, even when a password or sessions were
            // saved above.
            return loginRslt.ExeResult;
        }


        public override async Task<bool> IsLoginRequiredTask()
        {
            // Answered entirely by the login helper.
            return await _loginMng.IsLoginRequiredTask().ConfigureAwait(false);
        }

        public override async Task ExecLogout()
        {
            // Logout is done by the same helper that performed the login.
            await _loginMng.LogoutTask().ConfigureAwait(false);
        }

        #endregion
    }
}
