/*
 * Performs the send-password step of the EvvizaNet SMS login. Execute takes the password from the
 * contract DTO, or asks the user for it through GetPassword when the stored value is empty or
 * equals a fixed literal, then PUTs a password message to the link the previous step's result
 * holds. A 200 reply goes to ProcessCredentialsData, which stores the challenge id and next step
 * link on the result. Other replies, and any exception, give a fatal result. GetStepType reports
 * the eSendPassword type set in the constructor.
 */
using System.Net;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.SmsLogin
{
  public class SendCredentialsStep : LoginStepBase
  {
    public SendCredentialsStep(DialogManager dialogManager,
                               IFtxLogManager ftxLogger,
                               LogType logType,
                               EvvizaNetContractDTO evvizaNetContractDto,
                               string languageCode, string application, string version,
                               EvvizaParams sellazaParams,
                               IHelperManager specificPlatform)
      : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams,
             specificPlatform)
    {
      _stepType = LoginStepType.eSendPassword;
    }

    /// <summary>
    /// Nothing escapes the try block: every failure is recorded in the returned result as a status,
    /// code 99 and a description. The method needs lastLoginResult with NextStepLink set by the
    /// preceding step; a null one raises an exception that is caught and becomes a fatal result.
    /// </summary>
    public override async Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO evvizaContract,
                                                       BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem,
                                                       EvvizaLoginResult lastLoginResult)
    {
      var result = new EvvizaLoginResult();

      try
      {
        string userpass;

        // The dialog is used when the stored password is null, empty or exactly the literal
        // compared here; any other value is sent unchanged.
        if (string.IsNullOrEmpty(_evvizaNetContractDto.Password)
            ||
            (_evvizaNetContractDto.Password == "*a*c*l*t*r"))
        {
          // Attempt number 0 and an empty error message make GetPassword show the standard
          // contract-data input text.
          UserCredentialResponse credentials = await GetPassword(evvizaContract.Contract, batchLogDto, 0, string.Empty,
                                                                 result);
          // A null dialog result and a user cancel both return early, so the final debug log is
          // skipped on these two paths.
          if (credentials == null)
          {
            await dialogFailed(result, "User credentials not available! UI dialog failed!",
                               "User credentials not available! UI dialog failed!");
            return result;
          }

          if (credentials.IsCanceled)
          {
            await dialogCanceled(result, "Session cancelled by the user!", "Session cancelled by the user");
            return result;
          }

          userpass = credentials.Password;
          // Drops the local reference to the credentials object once the password has been copied
          // out.
          credentials = null;
        }
        else
        {
          //get the password from the evvizaNetContractDto
          userpass = _evvizaNetContractDto.Password;
        }

        // The message format follows EvvizaNetJob.MESSAGE_MODE, the same setting
        // ProcessCredentialsData checks to choose JSON or XML parsing of the reply.
        string message = EvvizaNetMessageFactory.GetSendPasswordMessage(userpass, EvvizaNetJob.MESSAGE_MODE);
        EvvizaLoginResult last = lastLoginResult;

        XHttpWebRequestPar requestPar = createHttpRequest(HttpMethod.Put, last.NextStepLink, null, message);
        await
          _ftxLogger.InfoTask(_logType,
                              "SendPassword PUT Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\"",
                              last.NextStepLink, _sellazaParams.HttpProxy, _sellazaParams.HttpProxyUser);

        XHttpWebResponse httpResponse = await _specificPlatform.HttpWebRequest.Put(requestPar);

        await
          _ftxLogger.InfoTask(_logType,
                              "SendPassword HttpStatusCode = \"{0}\" Response = \"{1}\"",
                              ((int) (httpResponse.StatusCode)).ToString(),
                              httpResponse != null ? httpResponse.XmlData : string.Empty);

        string response = httpResponse.XmlData;

        // Only HTTP 200 counts as success. IspContinue is set first, but ProcessCredentialsData
        // can still downgrade it to IspFatalError when the reply lacks a challenge or a link.
        if (httpResponse.StatusCode == HttpStatusCode.OK)
        {
          result.ExeResult.Status = ExeStatus.IspContinue;
          result.ExeResult.Result.ResultCode = 0;
          result.ExeResult.Result.ResultDescription = "OK";
          ProcessCredentialsData(httpResponse.XmlData, result);
        }
        else if (!string.IsNullOrEmpty(httpResponse.XmlData))
        {
          // A non-200 reply with a body goes to processError with the challenge-step-failed
          // resource text; a non-200 reply with an empty body gets the generic fatal code 99.
          processError(httpResponse, StringResource.EVVIZA_ChallengeStepFailed, result);
        }
        else
        {
          result.ExeResult.Status = ExeStatus.IspFatalError;
          result.ExeResult.Result.ResultCode = 99;
          result.ExeResult.Result.ResultDescription = "Password check failed.";
        }

        requestPar = null;
        httpResponse = null;
      }
      catch (System.Exception excp)
      {
        // The message and stack trace go into the description, so callers see the cause only
        // through the result.
        result.ExeResult.Status = ExeStatus.IspFatalError;
        result.ExeResult.Result.ResultCode = 99;
        result.ExeResult.Result.ResultDescription = string.Format(
          "EXCEPTION in SendCredentialsStep ExceptionMessage = \"{0}\" StackTrace = \"{1}\"",
          excp.Message,
          excp.StackTrace);
      }

      // Logs the final status, code and description, plus the bank's code and message when a bank
      // response is present.
      await _ftxLogger.DebugTask(_logType,
                                 "SendPassword Status = \"{0}\" ResultCode = \"{1}\" ResultDescription = " +
                                 "\"{2}\" BankCode = \"{3}\" BankMessage = \"{4}\"",
                                 result.ExeResult.Status, result.ExeResult.Result.ResultCode,
                                 result.ExeResult.Result.ResultDescription,
                                 result.ExeResult.BankResponse != null ? result.ExeResult.BankResponse.Code :
                                 string.Empty,
                                 result.ExeResult.BankResponse != null ? result.ExeResult.BankResponse.Message :
                                 string.Empty);
      return result;
    }

    /// <summary>
    /// On failure this overwrites the IspContinue status that Execute set with IspFatalError and
    /// code 99.
    /// </summary>
    private void ProcessCredentialsData(string response, EvvizaLoginResult result)
    {
      if (EvvizaNetJob.MESSAGE_MODE == EvvizaNetConstants.MESSAGE_MODE_JSON)
      {
        try
        {
          // A reply that is not valid JSON, or that has a missing or empty link array, throws
          // here, and the catch turns that into the fatal result. Only the first link entry is
          // read.
          CheckPasswordResponse checkPasswordResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CheckPasswordResponse>(
            response);

          result.ChallengeId = checkPasswordResponse.challenge;
          result.NextStepLink = checkPasswordResponse.link[0].href;
        }
        catch (System.Exception ex)
        {
          result.ExeResult.Status = ExeStatus.IspFatalError;
          result.ExeResult.Result.ResultCode = 99;
          result.ExeResult.Result.ResultDescription =
            string.Format(
              "EXCEPTION in SendCredentialsStep: Not possible to get ChallengeId and NextStepLink - ExceptionMessage = \"{0}\"",
              ex.Message);
        }
      }
      else
      {
        result.ChallengeId = StringUtil.ExtractSubString(response, "<challenge>", "</challenge>");
        result.NextStepLink = StringUtil.ExtractSubString(response, "<link href=\"", "\" rel=");

        // If either extracted value is null or empty, the step becomes fatal, so the next step
        // never starts without both.
        if (string.IsNullOrEmpty(result.ChallengeId) || string.IsNullOrEmpty(result.NextStepLink))
        {
          result.ExeResult.Status = ExeStatus.IspFatalError;
          result.ExeResult.Result.ResultCode = 99;
          result.ExeResult.Result.ResultDescription =
            string.Format(
              "SendCredentialsStep - Not possible to get ChallengeId and NextStepLink");
        }
      }
    }

    public override LoginStepType GetStepType()
    {
      return _stepType;
    }

    /// <summary>
    /// An attempt number of 0 uses the ContractDataInputText resource; a positive number builds a
    /// German retry text that names the attempt and the bank's last error. Execute passes 0, so
    /// only the resource text is reached in this class.
    /// </summary>
    private async Task<UserCredentialResponse> GetPassword(ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto,
                                                           int loginAttemptNo, string lastLoginErrorMessage,
                                                           EvvizaLoginResult result)
    {
      string msg = string.Empty;
      if (loginAttemptNo > 0)
      {
        msg = string.Format("Der {0}. Login-Versuch war nicht erfolgreich. Rückmeldung der" +
                            " Bank: '{1}'. Bitte geben sie die fehlenden Vertragdaten erneut ein. Diese werden nicht gespeichert.",
                            loginAttemptNo, lastLoginErrorMessage);
      }
      else
      {
        msg = StringResource.ContractDataInputText;
      }

      return
        await _dialogManager.GetUserIdAndPasswordTask(_logType, loginAttemptNo, msg, contractDetailDto, batchLogDto);
    }
  }
}
