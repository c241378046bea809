/*
 * Builds the BESR request message set. Each constructor fills exactly one of the two child
 * elements, the list request or the download request; the other stays null, and XmlSerializer
 * leaves it out of the output.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
   using System;
   using System.Xml.Serialization;

   /// <summary>
   /// The Besr Request
   /// </summary>
   public class UbsBesrRequestMessageSetV1
   {
      /// <summary>
      /// Default constructor since default constructors must be defined with webservices.
      /// </summary>
      public UbsBesrRequestMessageSetV1()
      {
      }

        /// <summary>
        /// The list variant: all of its arguments are passed on unchanged to
        /// UbsBesrListTransactionRequest.
        /// </summary>
        public UbsBesrRequestMessageSetV1(string accountId, string bankId, string accountType, bool isUnreadIncluded, bool isReadIncluded, string transactionId)
        {
            UbsBesrListTrnRq = new UbsBesrListTransactionRequest(accountId, bankId, accountType, isUnreadIncluded, isReadIncluded, transactionId);
        }

        /// <summary>
        /// The download variant: the arguments are swapped on the way down, because
        /// UbsBesrDownloadTransactionRequest takes the transaction id first.
        /// </summary>
        public UbsBesrRequestMessageSetV1(string besrId, string transactionId)
        {
            UbsBesrDlTrnRq = new UbsBesrDownloadTransactionRequest(transactionId, besrId);
        }
        #region Xml Serializable Properties

        [XmlElement(ElementName = "UBS.BESRLISTTRNRQ")]
        public UbsBesrListTransactionRequest UbsBesrListTrnRq { get; set; }


        [XmlElement(ElementName = "UBS.BESRDLTRNRQ")]
        public UbsBesrDownloadTransactionRequest UbsBesrDlTrnRq { get; set; }
        #endregion
    }
}
