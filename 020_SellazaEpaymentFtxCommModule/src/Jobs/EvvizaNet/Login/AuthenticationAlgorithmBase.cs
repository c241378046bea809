/*
 * Picks which login step runs next from the type of the step that just finished. The order is:
 * after session creation, send credentials; after the password step, send the challenge; after the
 * challenge step, stop. The constructor arguments are kept in protected fields and passed
 * unchanged to every step it creates, so all steps of one login share the same dialog manager,
 * logger, contract, language, application, version, parameters and platform helper.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    /// <summary>
    /// Subclasses can override GetNextStep to change the sequence while reusing the shared fields.
    /// </summary>
    public abstract class AuthenticationAlgorithmBase : IAuthenticationAlgorithm
    {
        protected readonly DialogManager _dialogManager;
        protected readonly IFtxLogManager _ftxLogger;
        protected readonly LogType _logType;
        protected readonly EvvizaNetContractDTO _evvizaNetContractDto;
        protected readonly string _languageCode;
        protected readonly string _application;
        protected readonly string _version;
        protected readonly EvvizaParams _sellazaParams;
        protected readonly IHelperManager _specificPlatform;

        public AuthenticationAlgorithmBase(DialogManager dialogManager, IFtxLogManager ftxLogger,
            LogType logType, EvvizaNetContractDTO evvizaNetContractDto, string languageCode,
            string application, string version, EvvizaParams sellazaParams,
            IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _evvizaNetContractDto = evvizaNetContractDto;
            _languageCode = languageCode;
            _application = application;
            _version = version;
            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
        }

        /// <summary>
        /// previousStepResult is not read here, so the choice depends only on the previous step's
        /// type; previousStep must be non-null because its type is read.
        /// </summary>
        public virtual IStep GetNextStep(EvvizaLoginResult previousStepResult, IStep previousStep)
        {
            IStep nextStep = null;

            // The step built after session creation is SendCredentialsStep, but the branch below
            // tests for eSendPassword, so the chain only continues if that step reports this type.
            if (previousStep.GetStepType() == LoginStepType.eCreateSession)
            {
                nextStep = new SendCredentialsStep(_dialogManager, _ftxLogger, _logType, _evvizaNetContractDto,
                    _languageCode, _application, _version, _sellazaParams, _specificPlatform);
            }
            else if (previousStep.GetStepType() == LoginStepType.eSendPassword)
            {
                nextStep = new SendChallengeStep(_dialogManager, _ftxLogger, _logType, _evvizaNetContractDto,
                    _languageCode, _application, _version, _sellazaParams, _specificPlatform);
            }
            else if (previousStep.GetStepType() == LoginStepType.eSendChallenge)
            {
                // A null step tells the caller that the login sequence is over; any step type not
                // listed above also falls through to null.
                nextStep = null;
            }

            return nextStep;
        }
    }
}
