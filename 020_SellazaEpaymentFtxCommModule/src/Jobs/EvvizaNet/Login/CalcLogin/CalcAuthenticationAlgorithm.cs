/*
 * Chooses the next login step for this login variant. It follows the base algorithm's step order
 * with one exception: once the password step has finished, control passes to
 * SendChallengeStepCalc.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.CalcLogin
{
   public class CalcAuthenticationAlgorithm : AuthenticationAlgorithmBase
   {
      public CalcAuthenticationAlgorithm(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType,                                       
                                           EvvizaNetContractDTO evvizaNetContractDto, string languageCode, string application, string version,
                                           EvvizaParams sellazaParams, IHelperManager specificPlatform)
                          : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams, specificPlatform)
      {
      }


      public override IStep GetNextStep(EvvizaLoginResult previousStepResult, IStep previousStep)
      {
         // This check runs before the base lookup, so after eSendPassword the base sequencing is
         // never consulted. The new step is built from this algorithm's inherited fields.
         if (previousStep.GetStepType() == LoginStepType.eSendPassword)
         {
            return new SendChallengeStepCalc(_dialogManager, _ftxLogger, _logType,
                                                             _evvizaNetContractDto,
                                                             _languageCode, _application, _version,
                                                             _sellazaParams, _specificPlatform);
         }

         // Every other step type falls through to the base class's sequencing unchanged.
         return base.GetNextStep(previousStepResult, previousStep);
      }
   }
}
