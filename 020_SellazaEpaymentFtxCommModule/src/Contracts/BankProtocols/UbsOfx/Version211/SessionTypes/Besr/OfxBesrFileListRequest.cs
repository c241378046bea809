namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

    /// <summary>
   /// Root element of the OFX document for a BESR file list request
   /// </summary>
   [XmlRoot(ElementName = "OFX")]
   public class OfxBesrFileListRequest
   {
        /// <summary>
        /// Parameterless constructor required by XmlSerializer; both message sets stay null until
        /// set.
        /// </summary>
        public OfxBesrFileListRequest() { }

        /// <summary>
        /// Builds a complete listing request: the signon block plus a BESR message set carrying
        /// only the list transaction for the given account.
        /// </summary>
        public OfxBesrFileListRequest(string contractNumber, UbsOfxParams ubsOfxParams, bool isLogOut, string accountId, string bankId, string accountType, bool isUnreadIncluded, bool isReadIncluded, string transactionId)
        {
            SignOnMsgsRqV1 = new SignonRequestMessageSetV1(contractNumber, ubsOfxParams, isLogOut);

            UbsBesrMsgsRqV1 = new UbsBesrRequestMessageSetV1(accountId, bankId, accountType, isUnreadIncluded, isReadIncluded, transactionId);
        }

      /// <summary>Gets or sets the signon information.</summary>
      /// <value>The sign on messages from request version1.</value>
      [XmlElement(ElementName = "SIGNONMSGSRQV1")]
      public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }

      /// <summary>
      /// Only the list transaction is populated here, so the download transaction element is null
      /// and the serializer leaves it out.
      /// </summary>
      [XmlElement(ElementName = "UBS.BESRMSGSRQV1")]
      public UbsBesrRequestMessageSetV1 UbsBesrMsgsRqV1 { get; set; }
   }
}
