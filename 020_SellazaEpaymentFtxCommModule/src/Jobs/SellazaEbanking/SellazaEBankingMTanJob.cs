/*
 * Runs a mobile-TAN banking contract by handing login, the login-required check and logout to a
 * SellazaLoginCode helper. SetData creates that helper, so it must be awaited before any other
 * call. ExecLogin passes the contract's password and contract to the helper. A changed password is
 * written back and the contract saved. On IspContinue the banking sessions are saved under the
 * contract's bank id. The helper's ExeResult is returned unchanged.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking
{
	public class SellazaEBankingMTanJob : SellazaEBankingBaseJob
	{
		private readonly SellazaEBankingStandardContractDTO _contract;

		/// <summary>
		/// Null until SetData runs. ExecLogin, IsLoginRequiredTask and ExecLogout all depend on it.
		/// </summary>
		private SellazaLoginCode _loginMng;

		public SellazaEBankingMTanJob(IHelperManager specificPlatform, SellazaEBankingStandardContractDTO c)
			: base(specificPlatform)
		{
			_contract = c;
		}

		public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog,
			BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
		{
			await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

			// Built after base setup has finished, from the inherited properties as they stand at
			// that point.
			_loginMng = new SellazaLoginCode(SpecificPlatform, FtxIntraService, ftxLogger, logType, languageCode, GetSwCode(), GetSwVersion(), SellazaEbankingParams);
        }

		public override ExecStateDTO UserInteractionRequired
		{
			get { return ExecStateDTO.RunAttended; }
		}

		public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
		{
			// A fresh GUID tags every log entry of this one login call so they can be matched.
			var logGuid = System.Guid.NewGuid().ToString();

			await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered SellazaEBankingEMatrixJob.ExecLogin: BatchLogDTO.Id = \"{1}\" SellazaEBankingEMatrixContractDTO.Number = \"{2}\"", logGuid, BatchLogDto.Id, _contract.Contract.Number);

			BatchLogItemDto = item;

			var ru = await _loginMng.LoginTask(logGuid, _contract.Password, _contract.Contract, BatchLogDto);

			// A null or empty new password means the stored password stays as it is.
			if (!string.IsNullOrEmpty(ru.NewPassword))
			{
				// The contract is updated in memory before saving, so the saved contract carries
				// the new password.
				_contract.Password = ru.NewPassword;

				await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);

				await FtxIntraService.SaveContract(_contract);
			}

			// Sessions are stored only when the login lets processing continue. Any other status
			// skips this step.
			if (ru.ExeResult.Status == ExeStatus.IspContinue)
			{
				await SaveSellazaEBankingSessions(logGuid, _contract.Contract.BankId);
			}

			await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SellazaEBankingEMatrixJob.ExecLogin:  ExeStatus = \"{1}\"", logGuid, ru.ExeResult.Status);

			return ru.ExeResult;

		}

		public override async Task<bool> IsLoginRequiredTask()
		{
			// Delegates to the helper, which must already exist.
			return await _loginMng.IsLoginRequiredTask();
		}

		public override async Task ExecLogout()
		{
			// Logout is entirely the helper's job.
			await _loginMng.LogoutTask();
		}
	}
}
