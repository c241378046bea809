/*
 * Turns the bank's XML reply to a DTA file upload into a Result holding a code and a description.
 * GetResult checks the raw text and has GetOfxDtaUploadResponse deserialize it. It then checks the
 * status chain and parses its code. A non-zero status code is passed straight through. A zero code
 * leads on to the upload's per-payment counters, each adding a localized message. Code 99 marks
 * every internal or structural failure; deserialization errors are logged, not thrown.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.DTA
{
    public class DtaResponseManager : IResponseProcessor
    {
        private IFtxLogManager _ftxLogger;
        private LogType _logType;
        public DtaResponseManager(IFtxLogManager ftxLogger, LogType logType)
        {
            _ftxLogger = ftxLogger;
            _logType = logType;
        }

        /// <summary>
        /// Returns a Result for all bad input instead of throwing; dtaFileName only fills the
        /// counter messages.
        /// </summary>
        public async Task<Result> GetResult(string logGuid, string xmlResponse, string dtaFileName)
        {
            Result result = new Result();

            // Check xml response
            if (string.IsNullOrEmpty(xmlResponse))
            {
                result.ResultCode = 99;
                result.ResultDescription = "Xml response is NULL!";
                return result;
            }

            OfxDtaUploadResponse ofxDtaUploadResponse = await GetOfxDtaUploadResponse(logGuid, xmlResponse);
            if (ofxDtaUploadResponse == null)
            {
                result.ResultCode = 99; // Hard Error /Internal Error
                result.ResultDescription = "Unexpected page received! Not possible to deserialize response! (<OFX>)";
                return result;
            }
            // Each link down to Status.Code is checked, so a reply that deserialized but lacks the
            // status element yields 99 instead of a null dereference.
            if (ofxDtaUploadResponse.DtaMsgsRsV1 == null || ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs == null || ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.Status == null || string.IsNullOrEmpty(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.Status.Code))
            {
                result.ResultCode = 99; // Hard Error /Internal Error
                result.ResultDescription = "Unexpected page received! (<CODE>)";
                return result;
            }

            int code;

            // A code that is present but not an integer is treated like a missing one.
            if (!Int32.TryParse(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.Status.Code, out code))
            {
                result.ResultCode = 99; // Hard Error /Internal Error
                result.ResultDescription = "Unexpected page received! (<CODE>)";
                return result;
            }

            result.ResultCode = code;
            // Severity "INFO" with message "Done" gives "INFO: Done"; an empty severity gives just
            // "Done".
            result.ResultDescription = ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.Status.Severity + (string.IsNullOrEmpty(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.Status.Severity) ? string.Empty : ": ") + ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.Status.Message;

            if (code != 0)
            {
                // Not send
                return result;
            }

            // Sending "ok".

            bool isBadValueValid = Int32.TryParse(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.DtaUlRs.UbsDtaInfo.Bad, out int ubsDtaInfoBad);
            // A counter that is missing or not numeric leaves its flag false and its value 0, so
            // its message is skipped below, except for the ok count, which gets its own message.
            bool isUnapprovedValueValid = Int32.TryParse(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.DtaUlRs.UbsDtaInfo.Unapproved, out int ubsDtaInfoUnapproved);
            bool isUnsignedValueValid = Int32.TryParse(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.DtaUlRs.UbsDtaInfo.Unsigned, out int ubsDtaInfoUnsigned);
            bool isChangedValueValid = Int32.TryParse(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.DtaUlRs.UbsDtaInfo.Changed, out int ubsDtaInfoChanged);
            bool isOkValueValid = Int32.TryParse(ofxDtaUploadResponse.DtaMsgsRsV1.UbsDtaUlTrnRs.DtaUlRs.UbsDtaInfo.IsOk, out int ubsDtaInfoIsOk);

            if (isBadValueValid && ubsDtaInfoBad != 0)
            {
                // Bad and changed messages take the file name first and the count second, while
                // unapproved and unsigned take the count first; the resource strings must match
                // these argument orders.
                result.ResultDescription += string.Format(StringResource.UBS_NoBadPay, dtaFileName, ubsDtaInfoBad);
            }
            if (isUnapprovedValueValid && ubsDtaInfoUnapproved != 0)
            {
                result.ResultDescription += String.Format(StringResource.UBS_NoUnappPay, ubsDtaInfoUnapproved, dtaFileName);
            }
            if (isUnsignedValueValid && ubsDtaInfoUnsigned != 0)
            {
                result.ResultDescription += string.Format(StringResource.UBS_NoUnsignedPay, ubsDtaInfoUnsigned, dtaFileName);
            }
            if (isChangedValueValid && ubsDtaInfoChanged != 0)
            {
                result.ResultDescription += string.Format(StringResource.UBS_NoChangedPay, dtaFileName, ubsDtaInfoChanged);
            }

            // The ok count is reported whenever it parses, even when it is zero.
            if (isOkValueValid)
            {
                result.ResultDescription += string.Format(StringResource.UBS_NoOkPay, dtaFileName, ubsDtaInfoIsOk);
            }
            else
            {
                result.ResultDescription += string.Format(StringResource.UBS_NoOkPayNotSent, dtaFileName);
            }

            // A zero status still ends as 99 when the ok count is unreadable or zero, or any bad
            // payment was reported: ok 5, bad 0 gives 0; ok 5, bad 1 gives 99. The other counters
            // only add text.
            if (!isOkValueValid || ubsDtaInfoIsOk == 0 || ubsDtaInfoBad != 0)
            {
                result.ResultCode = 99; // contains error
            }
            else
            {
                result.ResultCode = 0; // OK
            }

            return result;
        }

        /// <summary>
        /// Returns null on a deserialization failure; the exception is captured and logged after
        /// the try/catch with the log guid, so the caller only sees null.
        /// </summary>
        private async Task<OfxDtaUploadResponse> GetOfxDtaUploadResponse(string logGuid, string xmlResponse)
        {
            OfxDtaUploadResponse ofxDtaUploadResponse = null;

            ExceptionDispatchInfo capturedException = null;
            try
            {
                ofxDtaUploadResponse = XmlUtil.Deserialize<OfxDtaUploadResponse>(xmlResponse, string.Empty, string.Empty);
            }
            catch (Exception exception)
            {
                capturedException = ExceptionDispatchInfo.Capture(exception);
            }

            if (capturedException != null && capturedException.SourceException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, capturedException.SourceException, "LogGuid = \"{0}\" Not possible to deserialize response!", logGuid);
            }

            return ofxDtaUploadResponse;
        }
    }
}
