/*
 * Runs the signing step of an upload session that needs the user to confirm in real time. It
 * parses the challenge JSON received earlier and asks the user, through the dialog manager, for an
 * eCode or SMS response. That response is sent with a PUT to the first link of the signing object.
 * On success it returns the parsed second response, which must carry a link, with status
 * IspContinue. If the user does not continue, it cancels through the second link with a DELETE and
 * returns that outcome. Parse and protocol failures are logged and mapped to IspFatalError with
 * code 99.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.SessionTypes
{
  public class UploadHandlerSyncSigning : BaseUploadHandler, ISessionHandler
  {
    #region Public interface implementation

    /// <summary>
    /// Passes every argument unchanged to the base handler and adds no state of its own.
    /// </summary>
    public UploadHandlerSyncSigning(IFtxIntraService ftxIntraService,
      IHelperManager specificPlatform,
      IFtxLogManager ftxLogger,
      LogType logType,
      BatchLogDTO batchLogDto,
      EvvizaParams sellazaParams,
      EvvizaLoginResult loginResult,
      DialogManager dialogManager) : base(ftxIntraService, specificPlatform, ftxLogger, logType, batchLogDto, sellazaParams, loginResult, dialogManager)
    { }

    /// <summary>
    /// Sign payment
    /// </summary>
    public override async Task<EvvizaDataResult<PaymentFileSigningBase>> SignPaymentTask(string logGuid, string authType, string evvizaResponse, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItemDto, ContractDetailDTO contractDetailDto)
    {
      var result = new EvvizaDataResult<PaymentFileSigningBase>();

      #region Check response

      PaymentFileSigning paymentFileSigning = null; // 1] object returned from the 1st call
      try
      {
        // Malformed JSON throws here and is turned into a fatal result, with the exception message
        // and stack trace kept in the description.
        paymentFileSigning = JsonConvert.DeserializeObject<PaymentFileSigning>(evvizaResponse);
      }
      catch (Exception ex)
      {
        await _ftxLogger.FatalExceptionTask(_logType, ex, "Not possible to deserialize received json during signing process");

        result.Data = null;
        result.ExeResult = new ExeResult();
        result.ExeResult.Status = ExeStatus.IspFatalError;
        result.ExeResult.Result.ResultCode = 99;
        result.ExeResult.Result.ResultDescription = $"Message = \"Not possible to deserialize received json during signing process\" ExceptionMessage =\"{ex.Message}\" StackTrace = \"{ex.StackTrace}\"";

        return result;
      }
      #endregion

      string[] arrChallenge = null; // 2] Tries to split the received challenge
      ChallengeUserInput challengeResult = null; //3] it stores result after user dialog that is shown on the screen in order to accept transaction

      // The comparison ignores letter case through ToUpper; "calc" or "Calc" selects the
      // calculator eCode flow, and every other value falls through to the SMS flow.
      if (authType.ToUpper() == "CALC") //eCodeCalcResponse
      {
        // The challenge must contain exactly one '|', so that a value like "1234|5678" yields
        // "1234" and "5678" as the two arguments for the eCode dialog; zero or several separators
        // fail the length check.
        arrChallenge = paymentFileSigning.challenge.Split('|');
        if (arrChallenge == null || arrChallenge.Length != 2)
        {
          await _ftxLogger.FatalTask(_logType, "Challenge is not in correct format! Challenge = \"{0}\"", paymentFileSigning.challenge);
          // A malformed challenge does not return here; setting a fatal status sends it through
          // the status check below, which cancels the transaction just as it would after a user
          // refusal.
          challengeResult = new ChallengeUserInput();
          challengeResult.ExeResult = new ExeResult();
          challengeResult.ExeResult.Status = ExeStatus.IspFatalError;
        }
        else
        {
          challengeResult = await _evvizaNetDialogManager.GetECodeSignatureResponse(contractDetailDto.Number, arrChallenge[0], arrChallenge[1]);
        }
      }
      else
      {
        challengeResult = await _evvizaNetDialogManager.GetSmsSignatureResponse(contractDetailDto.Number);
      }

      XHttpWebResponse response = null;
      // [3] SendChallengeResponse
      if (challengeResult.ExeResult.Status != ExeStatus.IspContinue)
      {
        // Any status other than IspContinue (user refusal, dialog failure, bad challenge) cancels
        // through link[1] of the first response, and the cancel outcome becomes the returned
        // ExeResult.
        result.Data = null;

        var cancelResult = await CancelTransactionTask(logGuid, paymentFileSigning.link[1].href);
        result.ExeResult = cancelResult;

        return result;
      }

      var signChallengePayload = EvvizaNetMessageFactory.GetSendChallengeResponse(challengeResult.ResponseCode, EvvizaNetJob.MESSAGE_MODE);

      // link[0] of the first response is the signing endpoint; passing null for the timeout
      // differs from the fixed 4000 used by the cancel request.
      var requestPar = EvvizaNetJob.CreateHttpRequest(HttpMethod.Put, paymentFileSigning.link[0].href, null, signChallengePayload, _sellazaParams);
      await _ftxLogger.DebugTask(_logType, "SignTransaction PUT Url = \"{0}\" ProxyUrl =\"{1}\" Timeout = \"{2}\"", requestPar.Url, requestPar.ProxyUrl, requestPar.Timeout);
      response = await _specificPlatform.HttpWebRequest.Put(requestPar);

      await _ftxLogger.DebugTask(_logType, "SignTransaction StatusCode = \"{0}\" Data =\"{1}\"", (int)response.StatusCode, response.XmlData);
      // The raw body is stored before the status check, so callers can also see it when signing
      // fails.
      result.Response = response.XmlData;

      // Only 200 counts as success; processError fills the result from the error body.
      if ((int)response.StatusCode != 200)
      {
        processError(response.XmlData, "SignTransaction failed", result);
        return result;
      }
      #region Check response

      PaymentFileSigningBase paymentFileSigningBase = null; // [4] object returned from the 2nd call
      try
      {
        paymentFileSigningBase = JsonConvert.DeserializeObject<PaymentFileSigningBase>(response.XmlData);
      }
      catch (Exception ex)
      {
        await _ftxLogger.FatalExceptionTask(_logType, ex, "Not possible to deserialize sign transaction response");

        result.Data = null;
        result.ExeResult = new ExeResult();
        result.ExeResult.Status = ExeStatus.IspFatalError;
        result.ExeResult.Result.ResultCode = 99;
        result.ExeResult.Result.ResultDescription = $"Message = \"Not possible to deserialize sign transaction response\" ExceptionMessage =\"{ex.Message}\" StackTrace = \"{ex.StackTrace}\"";

        return result;
      }

      // A later step needs link[0] of this response, so a missing, empty or blank link is treated
      // as fatal even after a 200.
      if (paymentFileSigningBase == null || paymentFileSigningBase.link == null || paymentFileSigningBase.link.Length == 0 || string.IsNullOrEmpty(paymentFileSigningBase.link[0].href))
      {
        await _ftxLogger.FatalTask(_logType, "ExecuteTransaction link is not received");
        result.Data = null;
        result.ExeResult.Status = ExeStatus.IspFatalError;
        result.ExeResult.Result.ResultCode = 99;
        result.ExeResult.Result.ResultDescription = "ExecuteTransaction link is not received";
        return result;
      }
      #endregion
      result.Data = paymentFileSigningBase;
      // A fresh ExeResult replaces any earlier one, and the bank response code records the HTTP
      // status as text, for example "200".
      result.ExeResult = new ExeResult();
      result.ExeResult.Status = ExeStatus.IspContinue;
      result.ExeResult.Result.ResultCode = 0;
      result.ExeResult.Result.ResultDescription = "OK";
      result.ExeResult.BankResponse = new BankResponse();
      result.ExeResult.BankResponse.Code = ((int)response.StatusCode).ToString();
      return result;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Sends a DELETE to cancelUrl with a timeout of 4000 and returns an ExeResult describing the
    /// outcome.
    /// </summary>
    private async Task<ExeResult> CancelTransactionTask(string logGuid, string cancelUrl)
    {
      ExeResult result = null;

      var requestPar = EvvizaNetJob.CreateHttpRequest(HttpMethod.Delete, cancelUrl, 4000, string.Empty, _sellazaParams);
      await _ftxLogger.DebugTask(_logType, "CancelTransaction DELETE Url = \"{0}\" ProxyUrl = \"{1}\" Timeout = \"{2}\"", requestPar.Url, requestPar.ProxyUrl, requestPar.Timeout);
      var response = await _specificPlatform.HttpWebRequest.Delete(requestPar);

      await _ftxLogger.DebugTask(_logType, "CancelTransaction StatusCode = \"{0}\" Data =\"{1}\"", (int)response.StatusCode, response.XmlData);

      result = new ExeResult();
      // Only 204 counts as a successful cancel; any other status is handed to processError.
      if ((int)response.StatusCode != 204)
      {
        processError(response.XmlData, "Cancel transaction during signing process failed", result);
      }
      else
      {
        // A successful cancel still ends the session with IspTerminate and code 99, so callers
        // treat the signing as not completed.
        result.Status = ExeStatus.IspTerminate;
        result.Result.ResultCode = 99;
        result.Result.ResultDescription = "Cancelled transaction during signing process";
        result.BankResponse = new BankResponse();
        result.BankResponse.Code = ((int)response.StatusCode).ToString();
        result.BankResponse.Message = response.XmlData;
      }
      return result;
    }
    #endregion
  }
}
