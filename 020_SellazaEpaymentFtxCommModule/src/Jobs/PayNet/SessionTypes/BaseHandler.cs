/*
 * Builds a SOAP client for the PayNet web service and supplies the login data its calls need. The
 * constructor stores the contract, batch log, dialog manager, log type, parameters and logger,
 * then creates the client over HTTPS. GetAuthorization returns a cached Authorization, or obtains
 * credentials first from the stored contract number and password and otherwise from a user dialog
 * whose prompt reflects earlier failed attempts. The resulting user name and password are cached
 * in _authorization, and the password is also written into the parameters object.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.PayNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.PayNetClient;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet.SessionTypes
{
    public class BaseHandler
    {
        protected PayNetContractDTO _payNetContractDto;
        private readonly BatchLogDTO _batchLogDto;
        private readonly DialogManager _dialogManager;
        protected readonly LogType _logType;
        protected readonly PayNetParams _sellazaParams;
        protected readonly IFtxLogManager _ftxLogger;

        /// <summary>
        /// _authorization decides whether GetAuthorization asks for credentials again, while
        /// _userCredentials keeps the last answer, including a canceled one.
        /// </summary>
        protected UserCredentialResponse _userCredentials;
        protected Authorization _authorization;

        /// <summary>
        /// Created once in the constructor and kept for the handler's lifetime; it is protected so
        /// derived handlers can reach it.
        /// </summary>
        protected DWSPortClient _client;


        public BaseHandler(
            PayNetContractDTO payNetContractDto,
            BatchLogDTO batchLogDto,
            DialogManager dialogManager,
            LogType logType,
            PayNetParams sellazaParams,
            IFtxLogManager ftxLogger)
        {
            _payNetContractDto = payNetContractDto;
            _batchLogDto = batchLogDto;
            _dialogManager = dialogManager;
            _logType = logType;
            _sellazaParams = sellazaParams;
            _ftxLogger = ftxLogger;

            // Runs after the assignments so _sellazaParams is already set when the URL is built.
            GetClient();
        }

        private void GetClient()
        {
            var urlString = $"https://{_sellazaParams.Url}";

            // Transport mode makes the binding require HTTPS; no message-level credentials are
            // configured on it.
            var binding = new System.ServiceModel.BasicHttpBinding
            {
                Name = "UserNameSoapBinding",
                Security = {Mode = System.ServiceModel.BasicHttpSecurityMode.Transport}
            };
            
            _client = new DWSPortClient(binding, new System.ServiceModel.EndpointAddress(urlString));
        }


        protected async Task<UserCredentialResponse> GetCredentials(string logGuid, int loginAttempt, string lastErrorMessage)
        {
            // Both the contract number and the stored password must be non-blank to skip the
            // dialog, so the attempt number and last error only matter when one of them is
            // missing.
            if (!string.IsNullOrWhiteSpace(_payNetContractDto.Contract.Number) && !string.IsNullOrWhiteSpace(_payNetContractDto.Password))
            {
                return new UserCredentialResponse
                {
                    UserId = _payNetContractDto.Contract.Number,
                    Password = _payNetContractDto.Password
                };
            }

            return await GetUsernameAndPassword(logGuid, _payNetContractDto.Contract, _batchLogDto, loginAttempt, lastErrorMessage);
        }

        private async Task<UserCredentialResponse> GetUsernameAndPassword(string logGuid, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto, int loginAttemptNo, string lastLoginErrorMessage)
        {
            var message = string.Empty;

            // Attempt 0 is the first try and gets the plain prompt; attempt 2 with bank reply "X"
            // produces "Der 2. Login-Versuch..." with X quoted inside.
            if (loginAttemptNo > 0)
            {
                message = $"Der {loginAttemptNo}. Login-Versuch war nicht erfolgreich. Rückmeldung der Bank: '{lastLoginErrorMessage}'. Bitte geben sie die fehlenden Vertragdaten erneut ein. Diese werden nicht gespeichert.";
            }
            else
            {
                message = $"Bitte geben sie die fehlenden Vertragsdaten ein. Diese werden nicht gespeichert.";
            }

            // The dialog result is passed on unchanged, so a null or canceled answer reaches
            // GetAuthorization.
            var result = await _dialogManager.GetUserIdAndPasswordTask(_logType, loginAttemptNo, message, contractDetailDto, _batchLogDto);

            return result;
        }





        /// <summary>
        /// Returns null when the user cancels or no credentials come back; callers must treat null
        /// as an ended session. Credentials are fetched only while _authorization is null, so a
        /// retry with a higher attempt number asks again only after a caller clears that field.
        /// </summary>
        protected async Task<Authorization> GetAuthorization(string logGuid, int loginAttempt, string lastErrorMessage)
        {
            if (_authorization == null)
            {
                _userCredentials = await GetCredentials(logGuid, loginAttempt, lastErrorMessage);

                // A canceled dialog leaves _authorization null, so a later call asks again.
                if (_userCredentials == null || _userCredentials.IsCanceled)
                {
                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session canceled by the user.\"", logGuid);
                    return null;
                }

                _authorization = new Authorization()
                {
                    UserName = $"{_userCredentials.UserId}{(_sellazaParams.IsPayNet ? "_PM" : "")}",
                    Password = _userCredentials.Password
                };
                // Keeps the password that was just entered available through _sellazaParams after
                // this call returns.
                _sellazaParams.Password = _authorization.Password;
            }

            return _authorization;
        }
    }
}
