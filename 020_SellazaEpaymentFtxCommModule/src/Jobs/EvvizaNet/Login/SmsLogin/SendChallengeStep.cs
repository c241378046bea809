/*
 * Runs the SMS-challenge step of a login. It shows the user a dialog asking for the SMS code,
 * reads the entered code back from the dialog result, and sends it with a PUT request as a
 * challenge response to the link carried by the previous step's result. Execute drives the flow:
 * GetSMSCode builds the dialog through GetMetaXchange4SmsCodeDialog and
 * GetPageItems4SmsChallengeDialog, and ProcessChallenge sends the request only if the user
 * confirmed. Cancellation, a null dialog result and errors caught in ProcessChallenge are reported
 * as an ExeResult status (IspContinue, IspTerminate or IspFatalError) instead of being thrown.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin
{
    public class SendChallengeStep : LoginStepBase
    {
        /// <summary>
        /// The dialog's input field is created with this property name, and
        /// GetDialogResponse4SMSCode finds the entered code by the same name, so both uses must
        /// stay identical.
        /// </summary>
        private const string _CHALLENGE_RESPONSE_PROP_TYPE = "challengeResponse";


        public SendChallengeStep(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, 
                                 EvvizaNetContractDTO evvizaNetContractDto, string languageCode, string application, string version,
                                 EvvizaParams sellazaParams, IHelperManager specificPlatform)
            : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams, specificPlatform)
        {
            // Stored so GetStepType reports this step as eSendChallenge.
            _stepType = LoginStepType.eSendChallenge;
        }


        /// <summary>
        /// lastLoginResult must carry NextStepLink from the previous step, because that link is the
        /// URL the code is sent to.
        /// </summary>
        public async override Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO evvizaContract, BatchLogDTO batchLogDto,
                                                           BatchLogItemDTO batchLogItem, EvvizaLoginResult lastLoginResult)
        {
            EvvizaLoginResult loginResult = new EvvizaLoginResult();

            /** Get SMS code from User.
             */
            ChallengeUserInput userResult = await this.GetSMSCode(evvizaContract.Contract.Number, batchLogDto);
            // The request goes out only when the dialog ended with IspContinue. Otherwise the new
            // result gets just the dialog's ExeResult, so the caller sees IspTerminate or
            // IspFatalError and no request is sent.
            if (userResult.ExeResult.Status == ExeStatus.IspContinue)
            {
                /** Continue with the next step.
                 */
                loginResult = await this.ProcessChallenge(lastLoginResult.NextStepLink, userResult.ResponseCode);
            }
            else
            {
                /** Map *ExeResult to EvvizaLoginResult.
                 */
                loginResult.ExeResult = userResult.ExeResult;
            }

            return loginResult;
        }

        
        public override LoginStepType GetStepType()
        {
            return _stepType;
        }


        /// <summary>
        /// Any exception inside the try block, including while building the request or logging, is
        /// caught and turned into IspFatalError with code 99 and the exception message and stack
        /// trace. A result is therefore returned on every path through this block.
        /// </summary>
        protected async Task<EvvizaLoginResult> ProcessChallenge(string url, string smsCode)
        {
            EvvizaLoginResult loginResult = new EvvizaLoginResult();

            try
            {
                /** Build a challenge response
                 */
                string messageContent = EvvizaNetMessageFactory.GetSendChallengeResponse(smsCode, EvvizaNetJob.MESSAGE_MODE);

                XHttpWebRequestPar webrequest = base.createHttpRequest(HttpMethod.PUT, url, null, messageContent);
                await _ftxLogger.InfoTask(_logType, "SendChallengeResponse PUT Url = \"{0}\" HttpProxy = \"{1}\"", url, _sellazaParams.HttpProxy);
                XHttpWebResponse webResponse = await _specificPlatform.HttpWebRequest.Put(webrequest);
                await _ftxLogger.InfoTask(_logType, "SendChallengeResponse HttpStatusCode = \"{0}\" Response = \"{1}\"", ((Int32)webResponse.StatusCode).ToString(), (webResponse != null) ? webResponse.XmlData : String.Empty);

                // Any HTTP 200 counts as success whether or not a body came back. ResultCode is
                // set back to 0 so the caller sees a clean continue state.
                if (webResponse.StatusCode.Equals(HttpStatusCode.OK))
                {
                    // success: xml-response is empty
                    loginResult.ExeResult.Status = ExeStatus.IspContinue;
                    loginResult.ExeResult.Result.ResultCode = 0;    // restore
                    loginResult.ExeResult.Result.ResultDescription = "OK";
                }
                else if (!String.IsNullOrEmpty(webResponse.XmlData))
                {
                    // For a non-200 response that has a body, the body and the challenge-failed
                    // resource text go to processError, which fills loginResult.
                    this.processError(webResponse, StringResource.EVVIZA_ChallengeStepFailed, loginResult);
                }
                else
                {
                    // For a non-200 response with an empty body, the step terminates with code 99,
                    // and the numeric HTTP status is kept as the bank response code. For example,
                    // 403 is stored as "403".
                    loginResult.ExeResult.Status = ExeStatus.IspTerminate;
                    loginResult.ExeResult.Result.ResultCode = 99;
                    loginResult.ExeResult.Result.ResultDescription = "SendChallengeResponse failed";
                    loginResult.ExeResult.BankResponse = new BankResponse();
                    loginResult.ExeResult.BankResponse.Code = ((Int32)webResponse.StatusCode).ToString();
                }

                // Dispose manually
                webrequest = null;
                webResponse = null;
            }
            catch (Exception ex)
            {
                loginResult.ExeResult.Status = ExeStatus.IspFatalError;
                loginResult.ExeResult.Result.ResultCode = 99;
                loginResult.ExeResult.Result.ResultDescription = String.Format("EXCEPTION in SendChallengeResponse ExceptionMessage = \"{0}\" StackTrace = \"{1}\"", ex.Message, ex.StackTrace);
            }

            return loginResult;
        }


        /// <summary>
        /// There are three outcomes. A null dialog result is fatal. Missing button data or the
        /// cancel key terminates the step. Any other button continues with the entered code. If the
        /// code field is not found, the code stays empty but the status is still IspContinue.
        /// </summary>
        private async Task<ChallengeUserInput> GetSMSCode(string contractNumber, BatchLogDTO batchLogDto)
        {
            ChallengeUserInput result = new ChallengeUserInput();
            result.ExeResult = new ExeResult();

            // generate dialog
            MetaXchangeDTO dialogData = GetMetaXchange4SmsCodeDialog(contractNumber);

            MetaXchangeDTO mxResult = await _dialogManager.GetUserInputByFtxIntraTask(dialogData, batchLogDto, null);

            if (mxResult == null)
            {
                result.ExeResult.Status = ExeStatus.IspFatalError;
                result.ExeResult.Result.ResultCode = 99;
                result.ExeResult.Result.ResultDescription = "SMS login dialog returned NULL";
            }
            else if (mxResult.Buttons.Data == null || mxResult.Buttons.Data.Key == MetaXchangeConverter.BUTTON_CANCEL_KEY)
            {
                result.ExeResult.Status = ExeStatus.IspTerminate;
                result.ExeResult.Result.ResultCode = 99;
                // The leading "172*" is part of the description text exactly as the caller
                // receives it.
                result.ExeResult.Result.ResultDescription = "172*Session cancelled by the user.";
            }
            else
            {
                String code = String.Empty;
                GetDialogResponse4SMSCode(mxResult, out code);

                result.ExeResult.Status = ExeStatus.IspContinue;
                result.ExeResult.Result.ResultCode = 0;
                result.ExeResult.Result.ResultDescription = "SMS code received from dialog.";
                result.ResponseCode = code;
            }

            return result;
        }


        #region dialog manager
        /// <summary>
        /// Builds the dialog with the SMS login title and two buttons. Cancel is also set as
        /// Buttons.Cancel, and OK is set as Buttons.Default. Their keys are the same constants that
        /// GetSMSCode compares the pressed button against.
        /// </summary>
        private static MetaXchangeDTO GetMetaXchange4SmsCodeDialog(string contractNumber)
        {
            MetaXchangeDTO result = new MetaXchangeDTO();

            // dialog data
            result.MetaPage = new MetaDataPageDTO();
            result.MetaPage.PageName = StringResource.EVVIZA_LoginSmsTitle;
            result.MetaPage.Title = StringResource.EVVIZA_LoginSmsTitle;

            // buttons
            result.Buttons = new MetaDataButtonsDTO();
            result.Buttons.Items = new List<MetaDataChoiceDTO.Item>();
            result.Buttons.UseRadioButtons = false;

            /** Cancel
             */
            MetaDataChoiceDTO.Item item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            item.Name = StringResource.CancelDialogText;
            result.Buttons.Items.Add(item);
            result.Buttons.Cancel = item;

            /** OK
             */
            item = new MetaDataChoiceDTO.Item();
            item.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            item.Name = "OK";
            result.Buttons.Items.Add(item);
            result.Buttons.Default = item;

            // Page items are attached after the buttons. They define the input field whose value
            // is read back later.
            result.MetaPage.Items = GetPageItems4SmsChallengeDialog(contractNumber);

            return result;
        }


        /// <summary>
        /// Items are added in this order: a required, editable string field for the code; a group
        /// with the login procedure text; and the general info group that EvvizaNetDialogManager
        /// builds for the contract number.
        /// </summary>
        private static List<MetaDataBaseDTO> GetPageItems4SmsChallengeDialog(string contractNumber)
        {
            List<MetaDataBaseDTO> result = new List<MetaDataBaseDTO>()
            {
                new MetaDataStringDTO
                {
                    PropertyName = _CHALLENGE_RESPONSE_PROP_TYPE,
                    Label = StringResource.EVVIZA_SMSCodeLabel,
                    IsReadOnly = false,
                    IsOptional = false
                }
            };

            // login procedure info
            MetaDataGroupDTO infoDialogItem = new MetaDataGroupDTO()
            {
                Items = new List<MetaDataBaseDTO>(),
                Label = StringResource.EVVIZA_SMSLoginProcedureLabel
            };
            infoDialogItem.Items.Add(new MetaDataBaseDTO() { Label = StringResource.EVVIZA_SMSLoginProcedureText });
            result.Add(infoDialogItem);

            // append url and contract label
            MetaDataGroupDTO labelsDialogItem = EvvizaNetDialogManager.GetGeneralInfoGroup(contractNumber);
            result.Add(labelsDialogItem);

            return result;
        }


        /// <summary>
        /// Looks up the string item by the shared property name among the top-level page items. If
        /// no item is returned, code keeps its initial empty value.
        /// </summary>
        private void GetDialogResponse4SMSCode(MetaXchangeDTO mx, out String code)
        {
            code = String.Empty;

            /*** SMS code */
            MetaDataStringDTO msgData = MetaXchangeConverter.GetMetaDataStringDTO(mx.MetaPage.Items, _CHALLENGE_RESPONSE_PROP_TYPE);
            if (msgData != null) { code = msgData.Data; }
        }
        #endregion
    }
}
