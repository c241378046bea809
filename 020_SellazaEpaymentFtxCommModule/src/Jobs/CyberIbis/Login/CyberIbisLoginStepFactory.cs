using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.Login
{
    /// <summary>
    /// CyberIbis login: contract and password first, then the code from the printed list at the
    /// position the bank names.
    /// </summary>
    public class CyberIbisLoginStepFactory : ILoginStepFactory
    {
        private readonly UsernameAndPasswordLoginStep _usernameAndPasswordStep;
        private readonly TanEntryLoginStep _tanEntryStep;
        private IStep _lastStep;

        public CyberIbisLoginStepFactory(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, string swCode, string swVersion,
            CyberIbisContractDTO cyberIbisContractDto, string languageCode, CyberIbisParams sellazaParams, IHelperManager specificPlatform)
        {
            _usernameAndPasswordStep = new UsernameAndPasswordLoginStep(dialogManager, ftxLogger, logType, cyberIbisContractDto, languageCode, swCode, swVersion, sellazaParams, specificPlatform);
            _tanEntryStep = new TanEntryLoginStep(dialogManager, ftxLogger, logType, cyberIbisContractDto, languageCode, swCode, swVersion, sellazaParams, specificPlatform);
        }

        public IStep GetFirstStep()
        {
            _lastStep = _usernameAndPasswordStep;
            return _lastStep;
        }

        public IStep GetStep(BaseLoginResult lastResult)
        {
            if (_lastStep != _usernameAndPasswordStep || lastResult.Result == null)
            {
                // The code was the last step, or the user cancelled (no result).
                return null;
            }

            // 0: contract and password accepted, the list code follows. 1 (the password was wrong)
            // and 4711 (no list position in the page) repeat the first step.
            _lastStep = lastResult.Result.ResultCode == 0 ? (IStep)_tanEntryStep : _usernameAndPasswordStep;
            return _lastStep;
        }
    }
}
