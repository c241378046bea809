/*
 * Request bodies, result wrappers and response shapes for the Evviza protocol, with the connection
 * settings it uses. The lowercase property names are kept exactly as written.
 */
using Newtonsoft.Json;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet {
    public class authenticationReq {
        public string contract { get; set; }
    }
    public class authenticationPwd {
        public string password { get; set; }
    }

    public class authenticationChallengeResponse {
        public string challenge_response { get; set; }
    }

    public class EvvizaDataResult {
        /// <summary>
        /// Creating ExeResult with an empty BankResponse lets callers set result fields without
        /// first checking for null.
        /// </summary>
        public EvvizaDataResult() {
            ExeResult = new ExeResult() {
                BankResponse = new BankResponse()
            };
        }
        public ExeResult ExeResult { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// The generic form holds typed Data and also keeps the Response text separately.
    /// </summary>
    public class EvvizaDataResult<T> {
        public EvvizaDataResult() {
            ExeResult = new ExeResult() {
                BankResponse = new BankResponse()
            };
        }
        public ExeResult ExeResult { get; set; }
        public T Data { get; set; }
        public string Response { get; set; }
    }

    /// <summary>
    /// Uses public fields rather than properties, unlike the other types here.
    /// </summary>
    public class EvvizaErrorResponse {
        public string id;
        public string message;
        public string date;
    }

    /// <summary>
    /// Adds URL, header, authentication and timeout settings to the inherited SellazaParams.
    /// ForceHTTP is held as a string, not a bool.
    /// </summary>
    public class EvvizaParams: SellazaParams {
        public string Url { get; set; }
        public int Pain001UploadTimeout { get; set; }
        public string ContentType { get; set; }
        public string Accept { get; set; }
        public string Encoding { get; set; }
        public string BaseAuthUser { get; set; }
        public string BaseAuthPwd { get; set; }
        public string AcceptLanguage { get; set; }
        public string ForceHTTP { get; set; }
    }

    /// <summary>
    /// The link array holds LinkResponse entries, each with a rel and an href. The login timeout is
    /// kept as text.
    /// </summary>
    public class CreateSessionResponse {
        public LinkResponse[] link { get; set; }
        public string tokenType { get; set; }
        public string challenge { get; set; }
        public string loginId { get; set; }
        public string loginTimeoutInSec { get; set; }
    }

    public class DownloadFileResponse {
        public string name { get; set; }
        public string size { get; set; }
        public string type { get; set; }
        public LinkResponse[] link { get; set; }
        public string content { get; set; }
    }

    public class paymentFile {
        public string fileType { get; set; }
        public string fileName { get; set; }
        public string customerReference { get; set; }
        public string chargeNotification { get; set; }
        public string fileContentBase64 { get; set; }
    }

    /// <summary>
    /// Counts and the total amount arrive as strings and are not converted here.
    /// </summary>
    public class UploadResponse {
        public string status { get; set; }
        public string paymentCount { get; set; }
        public string paymentErrorCount { get; set; }
        public string totalAmount { get; set; }
        public string[] warningFlagType { get; set; }
    }
}
