namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.PAIN001
{
   using System.Xml.Serialization;
   using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

   /// <summary>
   /// Root element of the OFX document for the /PainUpload/ 'REST' API call
   /// </summary>
   [XmlRoot(ElementName = "OFX")]
   public class OfxPainUploadRequest
   {
      /// <summary>Gets or sets the signon information.</summary>
      /// <value>The sign on messages from request version1.</value>
      [XmlElement(ElementName = "SIGNONMSGSRQV1")]
      public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }
      
      /// <summary>Gets or sets the pain upload information.</summary>
      /// <value>The pain messages from request version1.</value>
      [XmlElement(ElementName = "UBS.PAINMSGSRQV1")]
      public UBS_PAINMSGSRQV1 UbsPain001MsgsRqV1 { get; set; }
   }
   
}
