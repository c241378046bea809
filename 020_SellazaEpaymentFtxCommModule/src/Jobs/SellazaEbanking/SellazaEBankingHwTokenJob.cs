using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking
{
	/// <summary>
	/// Job for a hardware-token contract; the base class does the shared e-banking work.
	/// </summary>
	public class SellazaEBankingHwTokenJob : SellazaEBankingBaseJob
	{
		private readonly SellazaEBankingHwTokenContractDTO _contract;

		public SellazaEBankingHwTokenJob(IHelperManager specificPlatform, SellazaEBankingHwTokenContractDTO c)
			: base(specificPlatform)
		{
			_contract = c;
		}

		/// <summary>
		/// Tells the caller which user interaction state this job waits in before it can go on.
		/// </summary>
		public override ExecStateDTO UserInteractionRequired
		{
			get { return ExecStateDTO.RunAttended; }
		}
	}
}
