/*
 * Login step that sends a challenge secret, serialized as a DxiRequest. Its RequestContent holds a
 * DxiLoginChallengeRequest element with a single Secret value. The constructor creates the nested
 * objects, so callers only assign strings.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class LoginByChallengeRequest
    {
        public LoginByChallengeRequest()
        {
            Header = new Header();
            RequestContent = new LoginByChallengeRequestContent();
            RequestContent.LoginRequestParams = new LoginByChallengeRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public LoginByChallengeRequestContent RequestContent { get; set; }      
    }

    public class LoginByChallengeRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "DxiLoginChallengeRequest")]
        public LoginByChallengeRequestParams LoginRequestParams { get; set; }
    }

    public class LoginByChallengeRequestParams
    {
        /// <summary>
        /// The secret goes out as whatever text is assigned. Nothing here transforms or validates
        /// it.
        /// </summary>
        [XmlElement(ElementName = "Secret")]
        public string Secret { get; set; }
    }
}
