/*
 * Runs the first login step: it POSTs a create-session request for the contract and turns the
 * reply into an EvvizaLoginResult. The scheme is http only when ForceHTTP is "Y", otherwise https,
 * and the path is the configured Url followed by "/IHB_Mobile/security/sessions". The reply is
 * read as JSON or as XML text, depending on EvvizaNetJob.MESSAGE_MODE. From the reply it takes the
 * token type, the link for the next step, the challenge id and the timeout.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    public class CreateSessionStep : LoginStepBase
    {
        public CreateSessionStep(DialogManager dialogManager, IFtxLogManager ftxLogger,
            LogType logType, EvvizaNetContractDTO evvizaNetContractDto, string languageCode,
            string application, string version, EvvizaParams sellazaParams,
            IHelperManager specificPlatform)
            : base(dialogManager, ftxLogger,
            logType, evvizaNetContractDto, languageCode,
            application, version, sellazaParams,
            specificPlatform)
        {
            // The step type is fixed here; AuthenticationAlgorithmBase reads it to decide that
            // credentials are sent next.
            _stepType = LoginStepType.eCreateSession;
        }

        public override async Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO contractDetailDto,
            BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, EvvizaLoginResult lastLoginResult)
        {
            EvvizaLoginResult evvizaLoginResult = new EvvizaLoginResult();

            string fullUrl = string.Format(_sellazaParams.ForceHTTP == "Y" ? "http://{0}{1}" : "https://{0}{1}",
                _sellazaParams.Url + "/IHB_Mobile",
                "/security/sessions");

            // The body is built in EvvizaNetJob.MESSAGE_MODE, the same mode ProcessCreateSessionData
            // uses to read the reply.
            string httpBodyStr = EvvizaNetMessageFactory.GetCreateSessionMessage(info.ContractId, EvvizaNetJob.MESSAGE_MODE);

            XHttpWebRequestPar httpRequest = createHttpRequest(HttpMethod.Post, fullUrl, null, httpBodyStr);

            await _ftxLogger.InfoTask(_logType, "CreateSession POST Url = \"{0}\" HttpProxy = \"{1}\" HttpBody = \"{2}\"", fullUrl,
                _sellazaParams.HttpProxy, httpBodyStr);
            var response = await _specificPlatform.HttpWebRequest.PostWithCustomHttpCodes(httpRequest);
            await _ftxLogger.InfoTask(_logType, "CreateSession HttpStatusCode = \"{0}\" Response = \"{1}\"", ((int)response.StatusCode).ToString(), response?.XmlData);

            // The evvizaLoginResult created above is replaced here, so only the object built from
            // the response is returned.
            evvizaLoginResult = xmlResultToEvvizaLoginResult(response);

            return evvizaLoginResult;
        }

        /// <summary>
        /// Sorts the response into three cases. Status 201 with a body means continue and parse.
        /// Any other status with a body goes to processError. An empty body at any status is a
        /// fatal error with code 99.
        /// </summary>
        private EvvizaLoginResult xmlResultToEvvizaLoginResult(XHttpWebResponse response)
        {
            EvvizaLoginResult result = new EvvizaLoginResult();

            if ((int)response.StatusCode == 201 && !string.IsNullOrEmpty(response.XmlData))
            {
                // Success is set before parsing on purpose: ProcessCreateSessionData can still
                // overwrite it with a fatal error if the body cannot be read.
                result.ExeResult.Status = ExeStatus.IspContinue;
                result.ExeResult.Result.ResultCode = 0;
                result.ExeResult.Result.ResultDescription = "OK";

                ProcessCreateSessionData(response.XmlData, result);
            }
            else if (!string.IsNullOrEmpty(response.XmlData))
            {
                processError(response, "Create session failed.", result);
            }
            else
            {
                result.ExeResult.Status = ExeStatus.IspFatalError;
                result.ExeResult.Result.ResultCode = 99;
                result.ExeResult.Result.ResultDescription = "Create session failed.";
            }

            return result;
        }

        private void ProcessCreateSessionData(string response, EvvizaLoginResult result)
        {
            // The JSON path only fails on an exception, such as a deserialization error or an
            // empty link array for link[0]. Missing fields simply leave null values. The XML path
            // instead checks that tokenType and the link were found.
            if (EvvizaNetJob.MESSAGE_MODE == EvvizaNetConstants.MESSAGE_MODE_JSON)
            {
                try
                {
                    CreateSessionResponse createSessionResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateSessionResponse>(response);
                    result.AuthenticationType = createSessionResponse.tokenType;
                    result.NextStepLink = createSessionResponse.link[0].href;
                    // When the reply has no challenge, loginId is used as the challenge id.
                    result.ChallengeId = createSessionResponse.challenge == null ? createSessionResponse.loginId : createSessionResponse.challenge;
                    result.ChallengeTimeout = createSessionResponse.loginTimeoutInSec;
                }
                catch (Exception ex)
                {
                    result.ExeResult.Status = ExeStatus.IspFatalError;
                    result.ExeResult.Result.ResultCode = 99;
                    result.ExeResult.Result.ResultDescription = string.Format("EXCEPTION in CreateSessionStep: Not possible to deserialize CreateSessionResponse object - ExceptionMessage = \"{0}\"", ex.Message);
                }
            }
            else
            {
                result.AuthenticationType = StringUtil.ExtractSubString(response, "<tokenType>", "</tokenType>");
                // Takes the text between the first `<link href="` and the following `" rel=`, so
                // only the first link in the reply is used.
                result.NextStepLink = StringUtil.ExtractSubString(response, "<link href=\"", "\" rel=");
                string challenge = StringUtil.ExtractSubString(response, "<challenge>", "</challenge>");
                // As in the JSON path, an empty challenge element falls back to the loginId
                // element.
                result.ChallengeId = string.IsNullOrEmpty(challenge) ? StringUtil.ExtractSubString(response, "<loginId>", "</loginId>") : challenge;
                result.ChallengeTimeout = StringUtil.ExtractSubString(response, "<loginTimeoutInSec>", "</loginTimeoutInSec>");

                if (string.IsNullOrEmpty(result.AuthenticationType) || string.IsNullOrEmpty(result.NextStepLink))
                {
                    result.ExeResult.Status = ExeStatus.IspFatalError;
                    result.ExeResult.Result.ResultCode = 99;
                    result.ExeResult.Result.ResultDescription = string.Format("Not possible to get AuthenticationType and NextStepLink");
                }
            }
        }

        public override LoginStepType GetStepType()
        {
            return _stepType;
        }
    }
}
