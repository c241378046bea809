namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA
{
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

   /// <summary>
   /// Root element of the OFX document for the /OfxDtaUpdload/ 'REST' API call
   /// </summary>
   [XmlRoot(ElementName = "OFX")]
   public class OfxDtaUploadResponse
   {
        /// <summary>Gets or sets the signon information.</summary>
        /// <value>The sign on messages from response version1.</value>
        [XmlElement(ElementName = "SIGNONMSGSRSV1")]
        public SignonResponseMessageSetV1 SignOnMsgsRsV1 { get; set; }

        /// <summary>Gets or sets the dta file uploading information.</summary>
        /// <value>The Dta messages from response version1.</value>
        [XmlElement(ElementName = "UBS.DTAMSGSRSV1")]
        public UBS_DTAMSGSRSV1 DtaMsgsRsV1 { get; set; }

    }
}
