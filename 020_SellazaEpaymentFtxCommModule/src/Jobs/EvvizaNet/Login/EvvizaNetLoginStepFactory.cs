/*
 * Builds the login authentication algorithm for an EvvizaNet job from the auth type named in a
 * state transition. The constructor stores the dialog, logging, contract, language, software and
 * platform dependencies once, and each algorithm is built from those same stored values. The type
 * string is matched case-insensitively against SMS, CALC and MAUTH. GRIDCARD throws instead of
 * building anything, and any other value gives null.
 */
using System;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using DialogManager = Sellaza.Epayment.Ftx.CommModule.Common.UI.DialogManager;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.CalcLogin;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.mAuthLogin;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    #region EvvizaNetLoginStepFactory

    class EvvizaNetLoginStepFactory
    {
        readonly DialogManager _dialogManager;
        readonly IFtxLogManager _ftxLogger;
        readonly LogType _logType;
        readonly string _swCode;
        readonly string _swVersion;
        readonly EvvizaNetContractDTO _evvizaNetContractDto;
        readonly string _languageCode;
        readonly EvvizaParams _sellazaParams;

        readonly IHelperManager _specificPlatform;


        public EvvizaNetLoginStepFactory(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, string swCode, string swVersion, EvvizaNetContractDTO evvizaNetContractDto, string languageCode, EvvizaParams sellazaParams, IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _swCode = swCode;
            _swVersion = swVersion;
            _evvizaNetContractDto = evvizaNetContractDto;
            _languageCode = languageCode;
            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
        }

        /// <summary>
        /// Returns a new algorithm instance on every call, so no state is shared between algorithms
        /// built by one factory. Callers must handle a null result for unrecognised types.
        /// </summary>
        public IAuthenticationAlgorithm GetAuthenticationAlgorithm(StateTransitionInfo authTypeInfo)
        {
            IAuthenticationAlgorithm result = null;

            // Upper-casing first lets "sms", "Sms" and "SMS" all pick the same case. AuthType must
            // not be null, or ToUpper throws before any case is tried.
            switch (authTypeInfo.AuthType.ToUpper())
            {
                case "SMS":
                    // The arguments differ in order from this factory's own constructor: the
                    // language code comes before swCode and swVersion here.
                    result = new SmsAuthenticationAlgorithm(_dialogManager, _ftxLogger, _logType, _evvizaNetContractDto, _languageCode, _swCode, _swVersion, _sellazaParams, _specificPlatform);
                    break;
                case "CALC":
                    result = new CalcAuthenticationAlgorithm(_dialogManager, _ftxLogger, _logType, _evvizaNetContractDto, _languageCode, _swCode, _swVersion, _sellazaParams, _specificPlatform);
                    break;
                case "MAUTH":
                    result = new MAuthAuthenticationAlgorithm(_dialogManager, _ftxLogger, _logType, _evvizaNetContractDto, _languageCode, _swCode, _swVersion, _sellazaParams, _specificPlatform);
                    break;
                case "GRIDCARD":
                    // Grid card raises an exception instead of giving null, so the caller sees an
                    // error rather than a missing algorithm.
                    throw new NotImplementedException("Grid card is not supported outside the test environment");
            }

            // Still null when the type was not SMS, CALC, MAUTH or GRIDCARD.
            return result;
        }
    }
    #endregion
}
