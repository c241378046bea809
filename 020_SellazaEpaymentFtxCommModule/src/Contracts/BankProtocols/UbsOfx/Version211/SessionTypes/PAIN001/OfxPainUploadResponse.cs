namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.PAIN001
{
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

    /// <summary>
    /// Root element of the OFX document for the /PainUpload/ 'REST' API call
    /// </summary>
    [XmlRoot(ElementName = "OFX")]
    public class OfxPainUploadResponse
    {

        /// <summary>Gets or sets the signon information.</summary>
        /// <value>The sign on messages from response version1.</value>
        [XmlElement(ElementName = "SIGNONMSGSRSV1")]
        public SignonResponseMessageSetV1 SignOnMsgsRsV1 { get; set; }

        /// <summary>Gets or sets the pain upload information.</summary>
        /// <value>The pain messages from response version1.</value>
        [XmlElement(ElementName = "UBS.PAINMSGSRSV1")]
        public UBS_PAINMSGSRSV1 PainMsgResponse { get; set; }
    }
}
