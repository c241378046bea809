/*
 * Picks the one ALSARIA login step once, in the constructor, from the contract's authentication
 * method. It hands that step out as the first step, and no step follows it.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.Login
{
    /// <summary>
    /// ALSARIA login in one step: with the smart card for a contract whose hardware token is
    /// connected, otherwise with contract, password and a code from the printed list.
    /// </summary>
    public class AlsariaLoginStepFactory : ILoginStepFactory
    {
        private readonly IStep _step;

        public AlsariaLoginStepFactory(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, string swCode, string swVersion,
            AlsariaContractDTO alsariaContractDto, string languageCode, SellazaParams sellazaParams, IHelperManager specificPlatform)
        {
            // A null AuthMethod counts as no connected token, so it falls to the password and code
            // step instead of failing.
            if (alsariaContractDto.Contract.AuthMethod != null && alsariaContractDto.Contract.AuthMethod.Type == AuthModeDTO.HwTokenConnected)
            {
                _step = new SmartCardLoginStep(dialogManager, ftxLogger, logType, alsariaContractDto, languageCode, swCode, swVersion, sellazaParams, specificPlatform);
            }
            else
            {
                // Here sellazaParams must be an AlsariaParams, because any other type makes this
                // cast throw InvalidCastException while the factory is being built.
                _step = new ContractPasswordAndStringcodeLoginStep(dialogManager, ftxLogger, logType, alsariaContractDto, languageCode, swCode, swVersion, (AlsariaParams)sellazaParams, specificPlatform);
            }
        }

        public IStep GetFirstStep()
        {
            return _step;
        }

        public IStep GetStep(BaseLoginResult lastResult)
        {
            // Returns null for every result, so the login ends after the first step whatever that
            // step returns.
            return null;
        }
    }
}
