/*
 * First login request, sending an identity and a password under the DxiRequest root. Its
 * RequestContent holds a DxiLoginRequest element. The constructor creates the nested objects, so
 * callers assign only the strings.
 */
using System.Security;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class LoginByUserIdAndPwdRequest
    {
        public LoginByUserIdAndPwdRequest()
        {
            Header = new Header();
            RequestContent = new LoginRequestContent();
            RequestContent.LoginRequestParams = new LoginRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public LoginRequestContent RequestContent { get; set; }      
    }

    public class LoginRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "DxiLoginRequest")]
        public LoginRequestParams LoginRequestParams { get; set; }
    }

    public class LoginRequestParams
    {
        /// <summary>
        /// The property IdentId is written as IdentID.
        /// </summary>
        [XmlElement(ElementName = "IdentID")]
        public string IdentId { get; set; }
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
    }
}
