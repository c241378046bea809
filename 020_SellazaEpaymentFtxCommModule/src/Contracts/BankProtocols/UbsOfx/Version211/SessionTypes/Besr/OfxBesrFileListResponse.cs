namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

    /// <summary>
    /// Root element of the OFX document returned for a BESR file list request
    /// </summary>
   [XmlRoot(ElementName = "OFX")]
   public class OfxBesrFileListResponse
   {
      /// <summary>Gets or sets the signon information.</summary>
      /// <value>The sign on messages from response version1.</value>
      [XmlElement(ElementName = "SIGNONMSGSRSV1")]
      public SignonResponseMessageSetV1 SignOnMsgsRsV1 { get; set; }

      /// <summary>Gets or sets the besr message.</summary>
      /// <value>The un[credit / debit] besr message response version1.</value>
      [XmlElement(ElementName = "UBS.BESRMSGSRSV1")]
      public UbsBesrResponseMessageSetV1 UbsBesrMsgsRsV1 { get; set; }
   }
}
