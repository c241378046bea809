/*
 * Models a hardware-token banking contract whose login can never succeed. ExecLogin records the
 * given item, builds a fatal-error result that carries a fixed message, logs that message as an
 * error and returns the result. Logout only writes a debug entry. Because IsLoginRequiredTask
 * always answers true, a login attempt for this job always ends in that fatal result.
 */
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking
{
	public class SellazaEBankingHwTokenJob : SellazaEBankingBaseJob
	{
		private readonly SellazaEBankingHwTokenContractDTO _contract;

		public SellazaEBankingHwTokenJob(IHelperManager specificPlatform, SellazaEBankingHwTokenContractDTO c)
			: base(specificPlatform)
		{
			_contract = c;
		}

		/// <summary>
		/// Reports that this job is run attended.
		/// </summary>
		public override ExecStateDTO UserInteractionRequired
		{
			get { return ExecStateDTO.RunAttended; }
		}

		private const string NoTokenPresent = "No hardware token present.";

		/// <summary>
		/// The hardware token is a device that this module cannot reach, so no token is ever present:
		/// a login is always required, and it fails with IspFatalError.
		/// </summary>
		public override Task<bool> IsLoginRequiredTask()
		{
			return Task.FromResult(true);
		}

		public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
		{
			// The item is stored on the base job before the result is built, so the base keeps the
			// item of the current login even though the login fails.
			BatchLogItemDto = item;

			var exeResult = new ExeResult { Status = ExeStatus.IspFatalError };
			// Status and result code are both set, so the failure shows as fatal whichever field
			// is read.
			exeResult.Result.ResultCode = FtxResultCode.FatalError;
			exeResult.Result.ResultDescription = NoTokenPresent;

			await FtxLogger.ErrorTask(LogType, "SellazaEBankingHwTokenJob.ExecLogin: BatchLogDTO.Id = \"{0}\" Message = \"{1}\"", BatchLogDto.Id, NoTokenPresent);
			return exeResult;
		}

		public override async Task ExecLogout()
		{
			// No session exists to close, so logout only logs.
			await FtxLogger.DebugTask(LogType, "SellazaEBankingHwTokenJob.ExecLogout: Message = \"{0}\"", NoTokenPresent);
		}
	}
}
