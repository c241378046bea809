/*
 * Response shapes for the Evviza protocol: an error-style envelope, hypermedia links and
 * payment-signing details.
 */
using Newtonsoft.Json;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet {
    /// <summary>
    /// The remaining-attempt count is nested as response, then authentication, then
    /// remainingAttempts.
    /// </summary>
    public class EvvizaResponse {
        public string id { get; set; }
        public string message { get; set; }
        public string date { get; set; }
        public response response { get; set; }
    }
    public class response {
        public authentication authentication { get; set; }

    }

    public class authentication {
        public string remainingAttempts { get; set; }
    }

    public class LinkResponse {
        [JsonProperty(PropertyName = "@rel")]
        public string rel { get; set; }
        [JsonProperty(PropertyName = "@href")]
        public string href { get; set; }
    }

    /// <summary>
    /// Inherits the link array from PaymentFileSigningBase and adds the transaction and challenge
    /// fields.
    /// </summary>
    public class PaymentFileSigning: PaymentFileSigningBase {
        public string transactionId { get; set; }
        public string transactionTimeoutInSec { get; set; }
        public string title { get; set; }
        public string text { get; set; }
        public string challenge { get; set; }
    }

    public class PaymentFileSigningBase {
        public LinkResponse[] link { get; set; }
    }
}
