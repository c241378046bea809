/*
 * Request that replaces an initial password, serialized as a DxiRequest. Its RequestContent holds
 * a DxiLoginChangeInitialPasswordRequest element with the current password and two new-password
 * entries. The constructor builds the nested objects so the three values can be set directly.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class LoginChangeInitialPasswordRequest
    {
        public LoginChangeInitialPasswordRequest()
        {
            Header = new Header();
            RequestContent = new LoginChangeInitialPasswordRequestContent();
            // The parameters holder is created here, so LoginRequestParams is never null on a new
            // instance.
            RequestContent.LoginRequestParams = new DxiLoginChangeInitialPasswordRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public LoginChangeInitialPasswordRequestContent RequestContent { get; set; }      
    }

    public class LoginChangeInitialPasswordRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "DxiLoginChangeInitialPasswordRequest")]
        public DxiLoginChangeInitialPasswordRequestParams LoginRequestParams { get; set; }
    }

    /// <summary>
    /// All three passwords go out as the caller encoded them (Base64, as at login); this class does
    /// not check that NewPassword1 matches NewPassword2.
    /// </summary>
    public class DxiLoginChangeInitialPasswordRequestParams
    {
        /// <summary>
        /// Any of the three values left null is omitted from the XML.
        /// </summary>
        [XmlElement(ElementName = "Password")]
        public string Password { get; set; }
        [XmlElement(ElementName = "NewPassword1")]
        public string NewPassword1 { get; set; }
        [XmlElement(ElementName = "NewPassword2")]
        public string NewPassword2 { get; set; }
    }
}
