/*
 * Defines the mobile-app login algorithm. After the session step it returns a
 * SendChallengeStepMAuth carrying the session result's challenge id and timeout, and it marks the
 * shared contract's auth method as PhotoTan.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.mAuthLogin
{
  internal class MAuthAuthenticationAlgorithm : AuthenticationAlgorithmBase
  {
    public MAuthAuthenticationAlgorithm(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType,
                                        EvvizaNetContractDTO evvizaNetContractDto, string languageCode, string application,
                                        string version,
                                        EvvizaParams sellazaParams, IHelperManager specificPlatform)
      : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams,
             specificPlatform)
    {
    }

    /// <summary>
    /// Only the session step leads on, to the mobile-app step, which takes the session's challenge
    /// and timeout; after any other step null ends the sequence.
    /// </summary>
    public override IStep GetNextStep(EvvizaLoginResult previousStepResult, IStep previousStep)
    {
      if (previousStep.GetStepType() == LoginStepType.eCreateSession)
      {
        var rstep = new SendChallengeStepMAuth(_dialogManager, _ftxLogger, _logType, _evvizaNetContractDto, _languageCode,
                                               _application, _version, _sellazaParams, _specificPlatform);
        // The challenge id and timeout are copied from the session step's result, so that result
        // must already hold them when this runs.
        rstep.ChallengeId = previousStepResult.ChallengeId;
        rstep.LoginTimeout = previousStepResult.ChallengeTimeout;

        // This changes the contract DTO that the algorithm and its steps share, so later readers
        // of AuthMethod see PhotoTan from this point on.
        _evvizaNetContractDto.Contract.AuthMethod.Name = "PhotoTan";
        _evvizaNetContractDto.Contract.AuthMethod.Type = AuthModeDTO.PhotoTan;

        return rstep;
      }

      return null;
    }
  }
}
