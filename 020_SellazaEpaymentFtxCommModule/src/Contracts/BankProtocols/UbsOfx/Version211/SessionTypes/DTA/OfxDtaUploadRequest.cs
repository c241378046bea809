namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA
{
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

   /// <summary>
   /// Root element of the OFX document for the /OfxDtaUpdload/ 'REST' API call
   /// </summary>
   [XmlRoot(ElementName = "OFX")]
   public class OfxDtaUploadRequest
   {
      /// <summary>Gets or sets the signon information.</summary>
      /// <value>The sign on messages from request version1.</value>
      [XmlElement(ElementName = "SIGNONMSGSRQV1")]
      public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }
      
      /// <summary>Gets or sets the dta file uploading information.</summary>
      /// <value>The Dta messages from request version1.</value>
      [XmlElement(ElementName = "UBS.DTAMSGSRQV1")]
      public UBS_DTAMSGSRQV1 UbsDtaMsgsRqV1 { get; set; }
   }

}
