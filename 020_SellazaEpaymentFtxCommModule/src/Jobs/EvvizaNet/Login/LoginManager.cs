namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    using System;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Ftx.CommModule.Common.UI;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Resources;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using ZalviRia.ServiceContracts;
    using ZalviRia.ServiceContracts.Data;
    
    /// <summary>
    /// Manages the login to and the logout from the bank.
    /// </summary>
    public class LoginManager
    {
        /// <summary>
        /// _ftxIntraService.
        /// </summary>
        private readonly IFtxIntraService _ftxIntraService;

        /// <summary>
        /// _ftxLogger.
        /// </summary>
        private readonly IFtxLogManager _ftxLogger;

        /// <summary>
        /// _logType.
        /// </summary>
        private readonly LogType _logType;

        /// <summary>
        /// _specificPlatform.
        /// </summary>
        private readonly IHelperManager _specificPlatform;

        /// <summary>
        /// _swCode.
        /// </summary>
        private readonly string _swCode;

        /// <summary>
        /// _swVersion.
        /// </summary>
        private readonly string _swVersion;

        /// <summary>
        /// _sellazaParams.
        /// </summary>
        private readonly EvvizaParams _sellazaParams;

        /// <summary>
        /// _languageCode.
        /// </summary>
        private readonly string _languageCode;

        /// <summary>
        /// _dialogManager.
        /// </summary>
        private readonly DialogManager _dialogManager;

        /// <summary>
        /// _loginStepsFactory.
        /// </summary>
        private EvvizaNetLoginStepFactory _loginStepsFactory;

        /// <summary>
        /// _contract.
        /// </summary>
        private EvvizaNetContractDTO _contract;

        /// <summary>
        /// _authenticationType.
        /// </summary>
        private string _authenticationType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginManager"/> class.
        /// </summary>
        /// <param name="evvizaContract">The EvvizaNet contract.</param>
        /// <param name="ftxIntraService">The database.</param>
        /// <param name="ftxLogger">The database logger Instance.</param>
        /// <param name="logType">The log type.</param>
        /// <param name="specificPlatform">The specific platform Helper Manager instance.</param>
        /// <param name="languageCode">The language code.</param>
        /// <param name="getSwCode">The swCode code.</param>
        /// <param name="getSwVersion">The swVersion code.</param>
        /// <param name="sellazaParams">The sellaza parameters.</param>
        public LoginManager(
            EvvizaNetContractDTO evvizaContract,
            IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger,
            LogType logType,
            IHelperManager specificPlatform,
            string languageCode,
            string getSwCode,
            string getSwVersion,
            EvvizaParams sellazaParams)
        {
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _specificPlatform = specificPlatform;
            _languageCode = languageCode;
            _swCode = getSwCode;
            _swVersion = getSwVersion;
            _sellazaParams = sellazaParams;
            _contract = evvizaContract;
            _dialogManager = new DialogManager(_ftxIntraService, ftxLogger);
            // The factory receives the same dialog manager, logger and parameters as this class,
            // so the steps it builds share one dialog channel with the error message shown after
            // login.
            _loginStepsFactory = new EvvizaNetLoginStepFactory(_dialogManager, _ftxLogger, _logType, _swCode, _swVersion, evvizaContract, _languageCode, _sellazaParams, _specificPlatform);
        }
        
        /// <summary>
        /// Gets the UI dialog manager.
        /// </summary>
        public DialogManager UiDialogManager
        {
            get { return _dialogManager; }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public EvvizaParams Parameters
        {
            get { return _sellazaParams; }
        }

        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        public string AuthenticationType
        {
            get { return _authenticationType; }
        }

        /// <summary>
        /// Performs the login.
        /// </summary>
        /// <param name="logGuid">The log unique identifier.</param>
        /// <param name="batchLogDto">The batch log dto.</param>
        /// <param name="batchLogItem">The batch log item.</param>
        /// <returns>Login result Task.</returns>
        public async Task<EvvizaLoginResult> LoginTask(
            string logGuid, 
            BatchLogDTO batchLogDto, 
            BatchLogItemDTO batchLogItem)
        {
            var stateInfo = new StateTransitionInfo();
            stateInfo.ContractId = _contract.Contract.Number;
            var step = (IStep)new CreateSessionStep(_dialogManager, _ftxLogger, _logType, _contract, _languageCode, string.Empty, _swVersion, _sellazaParams, _specificPlatform);
            // The session step runs alone with no previous result (null); its success is what
            // yields the authentication type that selects the rest of the chain.
            EvvizaLoginResult evvizaLoginResult = await step.Execute(stateInfo, _contract, batchLogDto, batchLogItem, null);

            // Kept separate from the session result so that, if the session step fails, the method
            // still returns that failure through the common exit below.
            EvvizaLoginResult lastStepResult = evvizaLoginResult;
            if (evvizaLoginResult.ExeResult.Status == ExeStatus.IspContinue)
            {
                stateInfo.AuthType = evvizaLoginResult.AuthenticationType;
                // Stored for the AuthenticationType property; it stays null until a session has
                // been created successfully.
                _authenticationType = evvizaLoginResult.AuthenticationType;
                var algorithm = _loginStepsFactory.GetAuthenticationAlgorithm(stateInfo);
                if (algorithm == null)
                {
                    // Returned before any message is shown, so an unknown authentication type
                    // produces no dialog for the user; the result code is 99 and the status is
                    // IspFatalError.
                    return new EvvizaLoginResult { ExeResult = new ExeResult { Status = ExeStatus.IspFatalError, Result = { ResultCode = 99, ResultDescription = "Authentication algorithm is unknown!" } } };
                }

                step = algorithm.GetNextStep(evvizaLoginResult, step);
                // Any non-success status ends the chain; a null step means the algorithm has
                // nothing more to run. GetNextStep receives the current step so it can decide what
                // follows it.
                while (lastStepResult.ExeResult.Status == ExeStatus.IspContinue && step != null)
                {
                    // Each step receives the previous step's result, so data returned by one
                    // authentication step is passed on to the next.
                    lastStepResult = await step.Execute(stateInfo, _contract, batchLogDto, batchLogItem, lastStepResult);

                    if (lastStepResult.ExeResult.Status == ExeStatus.IspContinue)
                    {
                        // Подготовка для перехода к следующему callback-у, если предыдущий callback выполнен успешно
                        step = algorithm.GetNextStep(lastStepResult, step);
                    }
                }

                algorithm = null;
            }
            
            // Copies the type from the shared state, which the steps may have changed, and not the
            // value captured after the session step; on a failed session the type stays whatever
            // StateTransitionInfo holds by default.
            lastStepResult.AuthenticationType = stateInfo.AuthType;
            // Only bank-side errors (IspError, IspFatalError) raise the dialog; other failure
            // statuses are returned silently to the caller.
            if (lastStepResult.ExeResult.Status == ExeStatus.IspError ||
                lastStepResult.ExeResult.Status == ExeStatus.IspFatalError)
            {
                // Awaited before returning, so the login result reaches the caller only after the
                // user has closed the dialog.
                await this.ShowInfoMessage(batchLogDto, _contract.Contract.Number, ErrorHelper.GetErrorMessage(lastStepResult.ExeResult.BankResponse));
            }
            
            return lastStepResult;
        }

        /// <summary>
        /// Performs the asynchronous logout operation.
        /// </summary>
        /// <returns>Awaitable operation.</returns>
        public async Task Logout()
        {
            var url = string.Format("https://{0}{1}", _sellazaParams.Url + "/IHB_Mobile", "/user/security/sessions");
            // The 4000 is passed as the request's timeout argument, keeping logout short so it
            // does not hold up the end of the job.
            var request = EvvizaNetJob.CreateHttpRequest(HttpMethod.Delete, url, 4000, string.Empty, _sellazaParams);
            await _ftxLogger.InfoTask(_logType, "Log out: DELETE session Url = \"{0}\" ProxyUrl = \"{1}\"", new object[] { request.Url, request.ProxyUrl });

            // No check is made on the status code; the response is only written to the log, so a
            // failed logout does not raise an error here.
            var response = await _specificPlatform.HttpWebRequest.Delete(request);
            await _ftxLogger.InfoTask(_logType, "Logged out from the session: StatusCode = \"{0}\" Response = \"{1}\"", new object[] { response.StatusCode, response.XmlData });
        }

        /// <summary>
        /// Show internal bank information message.
        /// </summary>
        /// <param name="batchLogDto">The batch log dto.</param>
        /// <param name="contractNumber">The contract number.</param>
        /// <param name="message">The information message.</param>
        /// <returns>Awaitable operation.</returns>
        private async Task ShowInfoMessage(BatchLogDTO batchLogDto, string contractNumber, string message)
        {
            var loginWithTanTransactionResp = GetMetaXchange4InfoMessage(contractNumber, message);
            // The user's answer is not used; the dialog only serves to show the bank's message and
            // wait for it to be dismissed.
            var metaXchangeDTO = await _dialogManager.GetUserInputByFtxIntraTask(loginWithTanTransactionResp, batchLogDto, null);
        }

        /// <summary>
        /// Gets the meta xchange dto for info message.
        /// </summary>
        /// <param name="contractNumber">The contract number.</param>
        /// <param name="message">The info message.</param>
        /// <returns>MetaXchange object.</returns>
        private static MetaXchangeDTO GetMetaXchange4InfoMessage(string contractNumber, string message)
        {
            var metaXchange = new MetaXchangeDTO();
            
            metaXchange.MetaPage = new MetaDataPageDTO();
            metaXchange.MetaPage.PageName = StringResource.EVVIZA_LoginWithECodeDialogText;
            metaXchange.MetaPage.Title = StringResource.EVVIZA_LoginWithECodeDialogText;

            metaXchange.Buttons = new MetaDataButtonsDTO();
            metaXchange.Buttons.Items = new System.Collections.Generic.List<MetaDataChoiceDTO.Item>();
            metaXchange.Buttons.UseRadioButtons = false;
                        
            MetaDataChoiceDTO.Item item;
            item = new MetaDataChoiceDTO.Item();
            item.Key = CommModule.Common.UI.MetaXchangeConverter.BUTTON_CANCEL_KEY;
            item.Name = StringResource.CancelDialogText;
            metaXchange.Buttons.Items.Add(item);
            // The same item object is both listed and set as Cancel, so the dialog identifies the
            // cancel button by reference to that list entry.
            metaXchange.Buttons.Cancel = item;

            item = new MetaDataChoiceDTO.Item();
            item.Key = CommModule.Common.UI.MetaXchangeConverter.BUTTON_OK_KEY;
            item.Name = "OK";
            metaXchange.Buttons.Items.Add(item);
            // OK is the default button, so confirming the dialog simply closes it.
            metaXchange.Buttons.Default = item;
            
            metaXchange.MetaPage.Items = GetPageItems4InfoMessage(contractNumber, message);
            return metaXchange;
        }

        /// <summary>
        /// Gets the page items for info message.
        /// </summary>
        /// <param name="contractNumber">The contract number.</param>
        /// <param name="message">The bank message.</param>
        /// <returns>The info page items.</returns>
        private static System.Collections.Generic.List<MetaDataBaseDTO> GetPageItems4InfoMessage(string contractNumber, string message)
        {
            var listItems = new System.Collections.Generic.List<MetaDataBaseDTO>();
            // The bank message is the only entry of its group, followed by a second group with the
            // contract details, so the user can see which contract the error belongs to.
            var group = new MetaDataGroupDTO() { Items = new System.Collections.Generic.List<MetaDataBaseDTO>(), Label = StringResource.EVVIZA_ValidationProcedureLabel };
            group.Items.Add(new MetaDataBaseDTO() { Label = message });
            listItems.Add(group);
            
            var groupOnlyContract = EvvizaNetDialogManager.GetGeneralInfoGroup(contractNumber);
            listItems.Add(groupOnlyContract);

            return listItems;
        }
    }
}
