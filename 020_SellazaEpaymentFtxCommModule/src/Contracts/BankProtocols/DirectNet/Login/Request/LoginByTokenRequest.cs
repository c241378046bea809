/*
 * Login step that selects a token, serialized as a DxiRequest. Its RequestContent holds a
 * DxiLoginTokenSelectionRequest element carrying one token index. The constructor creates the
 * nested objects, so callers set only strings.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class TokenSelectionRequest
    {
        public TokenSelectionRequest()
        {
            Header = new Header();
            RequestContent = new LoginByTokenRequestContent();
            RequestContent.LoginRequestParams = new LoginByTokenRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public LoginByTokenRequestContent RequestContent { get; set; }      
    }

    public class LoginByTokenRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "DxiLoginTokenSelectionRequest")]
        public LoginByTokenRequestParams LoginRequestParams { get; set; }
    }

    public class LoginByTokenRequestParams
    {
        /// <summary>
        /// The index is a string, unlike Token.Index, which is an int. A value of 2 must be
        /// assigned as "2".
        /// </summary>
        [XmlElement(ElementName = "TokenIndex")]
        public string TokenIndex { get; set; }
    }
}
