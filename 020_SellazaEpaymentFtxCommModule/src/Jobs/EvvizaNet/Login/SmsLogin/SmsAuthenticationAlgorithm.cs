/*
 * Defines the SMS-login authentication algorithm, which passes its nine collaborators unchanged
 * and in the same order to AuthenticationAlgorithmBase. It adds no members of its own, so step
 * selection and behaviour are whatever the base class provides.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin
{
  public class SmsAuthenticationAlgorithm : AuthenticationAlgorithmBase
  {
    public SmsAuthenticationAlgorithm(DialogManager dialogManager,
                                      IFtxLogManager ftxLogger,
                                      LogType logType,
                                      EvvizaNetContractDTO evvizaNetContractDto,
                                      string languageCode, string application, string version,
                                      EvvizaParams sellazaParams,
                                      IHelperManager specificPlatform)
      : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams,
             specificPlatform)
    {
    }
  }
}
