using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.Login
{
    /// <summary>
    /// e-Finance login: user id, contract and password first, then the code the card reader gives
    /// for the bank's challenge.
    /// </summary>
    public class EFinanceLoginStepFactory : ILoginStepFactory
    {
        private readonly UsernameAndPasswordLoginStep _usernameAndPasswordStep;
        private readonly EFinanceTanEntryLoginStep _tanEntryStep;
        private IStep _lastStep;

        public EFinanceLoginStepFactory(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, string swCode, string swVersion,
            EFinanceContractDTO eFinanceContractDto, string languageCode, SellazaParams sellazaParams, IHelperManager specificPlatform)
        {
            _usernameAndPasswordStep = new UsernameAndPasswordLoginStep(dialogManager, ftxLogger, logType, eFinanceContractDto, languageCode, swCode, swVersion, sellazaParams, specificPlatform);
            _tanEntryStep = new EFinanceTanEntryLoginStep(dialogManager, ftxLogger, logType, eFinanceContractDto, languageCode, swCode, swVersion, sellazaParams, specificPlatform);
        }

        public IStep GetFirstStep()
        {
            _lastStep = _usernameAndPasswordStep;
            return _lastStep;
        }

        public IStep GetStep(BaseLoginResult lastResult)
        {
            // The code is asked only once the bank has accepted the password (code 0) and sent
            // its challenge; after the code the login is complete.
            if (_lastStep == _usernameAndPasswordStep && lastResult.Result != null && lastResult.Result.ResultCode == 0)
            {
                _lastStep = _tanEntryStep;
                return _lastStep;
            }
            return null;
        }
    }
}
