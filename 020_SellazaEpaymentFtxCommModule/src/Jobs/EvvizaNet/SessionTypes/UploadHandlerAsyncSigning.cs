/*
 * Signs an uploaded payment file through an asynchronous photoTAN flow. The bank's upload response
 * is parsed for a transaction id and a polling link. A polling task then queries that link while a
 * dialog shows the QR image to the user, and the two outcomes are merged into one result. The
 * dialog manager is the shared state between them: its QuitPooling flag lets a failed or cancelled
 * dialog stop the polling loop, and the poller closes the modal dialog once the bank answers
 * positively. Polling is started before the dialog call is awaited, so both run at the same time.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts.Data;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.SessionTypes
{
    /// <summary>
    /// Overrides only the signing step and relies on its base class for the shared dependencies and
    /// for processError.
    /// </summary>
    public class UploadHandlerAsyncSigning : BaseUploadHandler, ISessionHandler
    {
        public UploadHandlerAsyncSigning(IFtxIntraService ftxIntraService, ZalviRia.ServiceContracts.IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, BatchLogDTO batchLogDto, EvvizaParams sellazaParams, EvvizaLoginResult loginResult, DialogManager dialogManager) : base(ftxIntraService, specificPlatform, ftxLogger, logType, batchLogDto, sellazaParams, loginResult, dialogManager)
        {
        }

        /// <summary>
        /// Returns the polling result, with its status replaced in two cases. A null dialog answer
        /// always becomes a fatal error. A dialog answer other than IspContinue replaces the
        /// outcome only when polling also did not end in IspContinue.
        /// </summary>
        public async override Task<EvvizaDataResult<PaymentFileSigningBase>> SignPaymentTask(string logGuid, string authType, string evvizaResponse, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItemDto, ContractDetailDTO contractDetailDto)
        {
            EvvizaDataResult<PaymentFileSigningBase> dataResult = new EvvizaDataResult<PaymentFileSigningBase>();
            PaymentFileSigning paymentFile;

            try
            {
                // The response must carry transactionId and at least one link. link[0].href
                // becomes the polling URL, so an empty or null link array would throw later,
                // outside this try.
                paymentFile = JsonConvert.DeserializeObject<PaymentFileSigning>(evvizaResponse);
            }
            catch (Exception exc)
            {
                dataResult.Data = null;
                // The nested Result initializer sets members on the Result object that ExeResult
                // already holds instead of creating a new one.
                dataResult.ExeResult = new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result =
                    {
                        ResultCode = 99,
                        ResultDescription = string.Format(
                            "Exception in UploadHandlerAsyncSigning.SignPaymentTask: {0}", dataResult.ExeResult.ToString())
                    }
                };
                await this._ftxLogger.FatalExceptionTask(this._logType, exc, "Exception in UploadHandlerAsyncSigning.SignPaymentTask");
                return dataResult;
            }

            await this._ftxLogger.DebugTask(this._logType, "SignPayment - Start async pooling thread ");

            // Deliberately not awaited here, so the poller runs while the dialog below is open.
            var challengePollingTask = poolForSigningSession(logGuid, paymentFile.link[0].href);

            // Shows the QR image for this transactionId and waits for the user's answer or for the
            // dialog to be closed.
            var userInputMasterTan = await _evvizaNetDialogManager.GetPhotoTanSignatureResponse(paymentFile.transactionId, "PhotoTan2.000.png", contractDetailDto, batchLogItemDto);

            // When the dialog was closed in the background, QuitPooling is left as it is and the
            // poller runs to its own end.
            if (!_evvizaNetDialogManager.BackgroundCloseDialog)
            {
                // A missing answer or any status other than IspContinue stops the polling loop at
                // its next condition check. A request already in flight still completes first.
                _evvizaNetDialogManager.QuitPooling = userInputMasterTan == null || userInputMasterTan.ExeResult.Status != ExeStatus.IspContinue;

                if (userInputMasterTan == null)
                {
                    await this._ftxLogger.FatalTask(this._logType, "Not possible to scan QR-code", logGuid);
                }
                else if(userInputMasterTan.ExeResult.Status != ExeStatus.IspContinue)
                {
                    await this._ftxLogger.DebugTask(this._logType, "QR-code scan has been cancelled by the user.", logGuid);
                }
            }

            var poolingResult = await challengePollingTask;

            await this._ftxLogger.DebugTask(this._logType, "SignPayment - Awaited async pooling thread");

            // Example: if the user cancels and the poller ends through processError, the cancel
            // result is reported. If the poller received 200 first, its IspContinue result is kept
            // despite the cancel.
            if (userInputMasterTan == null)
            {
                poolingResult.ExeResult = new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result = new Result
                    {
                        ResultCode = 99,
                        ResultDescription = "Not possible to scan QR-code.Error!"
                    }
                };
            }
            else if (userInputMasterTan.ExeResult.Status != ExeStatus.IspContinue && poolingResult.ExeResult.Status != ExeStatus.IspContinue)
            {
                //When Polling succeeds, even when cancelation (by user) has been triggered  before successful signing
                //report the signing result as the contract has been signed definitly
                poolingResult.ExeResult = userInputMasterTan.ExeResult;
            }

            await this._ftxLogger.DebugTask(this._logType, "Exit UploadHandlerAsyncSigning.SignPaymentTask {0}", poolingResult.ExeResult.ToString());

            dataResult = poolingResult;

            return dataResult;
        }

        /// <summary>
        /// OK (200) and NoContent (204) both count as a successful answer from the signer.
        /// </summary>
        protected bool isResponsePositive(HttpStatusCode returnStatusCode)
        {
            return returnStatusCode == HttpStatusCode.OK || returnStatusCode == HttpStatusCode.NoContent;
        }

        //Buildin additionnal Task for OTP pooling - very specific OTP Sign mechanism only for EVVIZANet
        protected async Task<EvvizaDataResult<PaymentFileSigningBase>> poolForSigningSession(string logGuid, string poolLink)
        {
            EvvizaDataResult<PaymentFileSigningBase> dataResult = new EvvizaDataResult<PaymentFileSigningBase>();
            // The same GET request object is reused for every poll.
            var requestParameters = EvvizaNetJob.CreateHttpRequest(ZalviRia.ServiceContracts.Data.HttpMethod.Get, poolLink, 1000, string.Empty,
                this._sellazaParams);
            var httpResp = await this._specificPlatform.HttpWebRequest.Get(requestParameters);
            // Response always holds the most recent body, so error paths also return what the bank
            // last sent.
            dataResult.Response = httpResp.XmlData;
            
            try
            {
                // Polling continues only while the answer is unsuccessful, its JSON id parses to
                // 10026, and QuitPooling is false. Any other id ends the loop and falls through to
                // processError. A body that is not JSON, or an id that is not an integer, throws
                // and is handled by the catch below. Because && short-circuits, a positive
                // response is never parsed here.
                while (!isResponsePositive(httpResp.StatusCode) && int.Parse(JsonConvert.DeserializeObject<EvvizaResponse>(httpResp.XmlData).id) == 10026 && !_evvizaNetDialogManager.QuitPooling)
                {
                    // Pauses one second between polls by blocking the current thread until the
                    // delay ends.
                    System.Threading.Tasks.Task.Delay(1000).Wait();

                    httpResp = await this._specificPlatform.HttpWebRequest.Get(requestParameters);

                    dataResult.Response = httpResp.XmlData;
                    if (isResponsePositive(httpResp.StatusCode))
                    {
                        // Closes the dialog the user is looking at once the bank confirms signing.
                        // The loop then exits on its next condition check.
                        _evvizaNetDialogManager.CloseModalDialog(string.Empty);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while polling is reported as fatal code 99, with the exception
                // message and stack trace in the description.
                dataResult.Data = null;
                dataResult.ExeResult = new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result =
                    {
                        ResultCode = 99,
                        ResultDescription =
                            $"Message = \"Exception in SignPaymentTask: Something broke while pooling\" ExcveptionMessage =\"{exc.Message}\" StackTrace = \"{exc.StackTrace}\""
                    }
                };

                return dataResult;
            }

            // A positive answer can come from the first request or from the last poll.
            if (isResponsePositive(httpResp.StatusCode))
            {
                //Positive from Signer, Fetch has to be done on common JSON Parser level
                PaymentFileSigningBase paymentFile;
                try
                {
                    // Parsed as the base type, because only the links and common fields are needed
                    // from the signer's answer.
                    paymentFile = JsonConvert.DeserializeObject<PaymentFileSigningBase>(httpResp.XmlData);
                }
                catch (Exception exc)
                {
                    dataResult.Data = null;
                    dataResult.ExeResult = new ExeResult
                    {
                        Status = ExeStatus.IspFatalError,
                        Result =
                        {
                            ResultCode = 99,
                            ResultDescription = 
                                    $"Message = \"Exception in SignPaymentTask: Not possible to deserialize received json\" ExceptionMessage =\"{exc.Message}\" StackTrace = \"{exc.StackTrace}\""
                        }
                    };

                    return dataResult;
                }

                // A positive answer without a non-empty first link href is still treated as fatal
                // with code 99.
                if (paymentFile == null || paymentFile.link == null || paymentFile.link.Length == 0 || string.IsNullOrEmpty(paymentFile.link[0].href))
                {
                    dataResult.Data = null;
                    // Here the existing ExeResult is modified in place rather than replaced.
                    dataResult.ExeResult.Status = ExeStatus.IspFatalError;
                    dataResult.ExeResult.Result.ResultCode = 99;
                    dataResult.ExeResult.Result.ResultDescription = "ExecuteTransaction link is not received";

                    return dataResult;
                }

                dataResult.Data = paymentFile;
                // On success the status code is kept as text, for example "200" or "204",
                // formatted with the invariant culture.
                dataResult.ExeResult = new ExeResult
                {
                    Status = ExeStatus.IspContinue,
                    Result =
                    {
                        ResultCode = 0,
                        ResultDescription = "OK"
                    },
                    BankResponse = new BankResponse
                    {
                        Code = ((int) httpResp.StatusCode).ToString(CultureInfo.InvariantCulture),
                        Message = httpResp.XmlData
                    }
                };

                return dataResult;
            }

            // Reached when the last response was not successful, whether polling stopped on
            // another id or because QuitPooling was set. processError then fills dataResult from
            // that body.
            processError(httpResp.XmlData, "SignPaymentTask failed", dataResult);
            return dataResult;
        }
    }
}
