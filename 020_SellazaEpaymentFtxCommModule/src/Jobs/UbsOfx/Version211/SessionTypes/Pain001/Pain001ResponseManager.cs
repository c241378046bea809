/*
 * Turns an OFX XML reply to a pain.001 upload into a Result holding a numeric code and a text
 * description. GetResult rejects empty input, parses the reply through GetOfxPainUploadResponse,
 * and then reads the sign-on status code; if that code is missing or not numeric, the result is
 * 99. The description comes from the payment transaction status when that section exists, and from
 * the sign-on status otherwise. Only a code of zero adds the bad, unapproved, unsigned and changed
 * payment counts to the description.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.PAIN001;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.Pain001
{
    public class Pain001ResponseManager : IResponseProcessor
    {
        private IFtxLogManager _ftxLogger;

        private LogType _logType;

        /// <summary>
        /// The logger and log type are kept only for reporting failures in
        /// GetOfxPainUploadResponse.
        /// </summary>
        public Pain001ResponseManager(IFtxLogManager ftxLogger, LogType logType)
        {
            _ftxLogger = ftxLogger;
            _logType = logType;
        }

        /// <summary>
        /// Every early exit uses code 99 with a fixed message. Past those exits, the code is the
        /// parsed sign-on status. The file name is used only in the count texts added on success.
        /// </summary>
        public async Task<Result> GetResult(string logGuid, string xmlResponse, string dtaFileName)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(xmlResponse))
            {
                result.ResultCode = 99;
                result.ResultDescription = "Xml response is NULL!";

                return result;
            }

            OfxPainUploadResponse ofxResponse = await GetOfxPainUploadResponse(logGuid, xmlResponse);

            if (ofxResponse == null)
            {
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! Not possible to deserialize response! (<OFX>)";

                return result;
            }

            // Each level is checked separately because the parsed object can omit any element.
            // Without these checks, a partial reply would throw instead of returning 99.
            if(ofxResponse.SignOnMsgsRsV1 == null ||
                ofxResponse.SignOnMsgsRsV1.SignOnResponse == null ||
                ofxResponse.SignOnMsgsRsV1.SignOnResponse.Status == null ||
                string.IsNullOrEmpty(ofxResponse.SignOnMsgsRsV1.SignOnResponse.Status.Code))
            {
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (<CODE>)";

                return result;
            }

            int responseCode;

            // A code such as "0" or "15500" passes through as a number. A value such as "abc"
            // yields 99 with the same message as a missing code.
            if (int.TryParse(ofxResponse.SignOnMsgsRsV1.SignOnResponse.Status.Code, out responseCode) == false)
            {
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (<CODE>)";

                return result;
            }

            result.ResultCode = responseCode;

            // With severity "ERROR" and message "Rejected", the description becomes "ERROR:
            // Rejected". With an empty severity, it is just the message.
            if(ofxResponse.PainMsgResponse != null &&
                ofxResponse.PainMsgResponse.UbsPainReturnResponse != null &&
                ofxResponse.PainMsgResponse.UbsPainReturnResponse.TransactionStatus != null)
            {
                //<SEVERITY>, <MSG>

                result.ResultDescription = ofxResponse.PainMsgResponse.UbsPainReturnResponse.TransactionStatus.Severity +
                                    (string.IsNullOrEmpty(ofxResponse.PainMsgResponse.UbsPainReturnResponse.TransactionStatus.Severity) ? string.Empty : ": ") +
                                    ofxResponse.PainMsgResponse.UbsPainReturnResponse.TransactionStatus.Message;
            }
            else
            {
                // A reply without the payment section, such as a rejected sign-on, carries the
                // sign-on status text.
                result.ResultDescription = (String.IsNullOrEmpty(ofxResponse.SignOnMsgsRsV1.SignOnResponse.Status.Severity) ? string.Empty : ofxResponse.SignOnMsgsRsV1.SignOnResponse.Status.Severity + ": ") + ofxResponse.SignOnMsgsRsV1.SignOnResponse.Status.Message;
            }

            // A nonzero code returns with only the status text; no payment counts are read.
            if (responseCode != 0)
            {
                return result;
            }

            // On code zero, the counts come from the payment section's PainInfo without further
            // null checks.
            int numStatusBad = ofxResponse.PainMsgResponse.UbsPainReturnResponse.PainResponseContent.PainInfo.NumStatusBad;
            int numStatusUnapproved = ofxResponse.PainMsgResponse.UbsPainReturnResponse.PainResponseContent.PainInfo.NumStatusUnapproved;
            int numStatusUnsigned = ofxResponse.PainMsgResponse.UbsPainReturnResponse.PainResponseContent.PainInfo.NumStatusUnsigned;
            int numStatusChanged = ofxResponse.PainMsgResponse.UbsPainReturnResponse.PainResponseContent.PainInfo.NumStatusChanged;
            int numStatusOk = ofxResponse.PainMsgResponse.UbsPainReturnResponse.PainResponseContent.PainInfo.NumStatusOk;

            // Argument order differs between these formats: the file name comes first for the bad
            // and changed texts, and the count comes first for the unapproved and unsigned texts.
            // Each resource string's placeholders must match its order.
            result.ResultDescription += string.Format(StringResource.UBS_NoBadPay, dtaFileName, numStatusBad);
            result.ResultDescription += string.Format(StringResource.UBS_NoUnappPay, numStatusUnapproved, dtaFileName);
            result.ResultDescription += string.Format(StringResource.UBS_NoUnsignedPay, numStatusUnsigned, dtaFileName);
            result.ResultDescription += string.Format(StringResource.UBS_NoChangedPay, dtaFileName, numStatusChanged);

            return result;
        }

        /// <summary>
        /// Returns null when parsing fails, so GetResult reports 99 instead of throwing.
        /// </summary>
        private async Task<OfxPainUploadResponse> GetOfxPainUploadResponse(string logGuid, string xmlResponse)
        {
            OfxPainUploadResponse deserializedResponse = null;

            ExceptionDispatchInfo caughtException = null;

            try
            {
                deserializedResponse = XmlUtil.Deserialize<OfxPainUploadResponse>(xmlResponse, string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                // The exception is kept and logged after the try block together with the log GUID.
                // It is never rethrown.
                caughtException = ExceptionDispatchInfo.Capture(ex);
            }

            if (caughtException != null && caughtException.SourceException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, caughtException.SourceException, "LogGuid = \"{0}\" Not possible to deserialize response!", logGuid);
            }

            return deserializedResponse;
        }
    }
}
