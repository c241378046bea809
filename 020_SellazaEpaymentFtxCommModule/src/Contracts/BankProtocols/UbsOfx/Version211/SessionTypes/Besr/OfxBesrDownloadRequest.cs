namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;


   /// <summary>
   /// Root element of the OFX document for the /OfxBesrDownload/ 'REST' API call 
   /// </summary>
   [XmlRoot(ElementName = "OFX")]
   public class OfxBesrDownloadRequest
   {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer, which leaves both message sets null
        /// until the deserializer fills them.
        /// </summary>
        public OfxBesrDownloadRequest() { }

        /// <summary>
        /// Builds a complete download request: the signon block from the contract number and
        /// parameters, plus a BESR message set carrying only the download transaction.
        /// </summary>
        public OfxBesrDownloadRequest(string contractNumber, UbsOfxParams ubsOfxParams, bool isLogOut, string besrId, string transactionId)
        {
            SignOnMsgsRqV1 = new SignonRequestMessageSetV1(contractNumber, ubsOfxParams, isLogOut);

            UbsBesrMsgsRqV1 = new UbsBesrRequestMessageSetV1(besrId, transactionId);
        }

      /// <summary>Gets or sets the signon information.</summary>
      /// <value>The sign on messages from request version1.</value>
      [XmlElement(ElementName = "SIGNONMSGSRQV1")]
      public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }

      /// <summary>
      /// Only the download transaction is populated here, so the list transaction element is null
      /// and the serializer leaves it out.
      /// </summary>
      [XmlElement(ElementName = "UBS.BESRMSGSRQV1")]
      public UbsBesrRequestMessageSetV1 UbsBesrMsgsRqV1 { get; set; }
   }
}
