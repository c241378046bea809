/*
 * Builds a BESR file-list request. The transaction wrapper gives the transaction id to its base
 * class and nests a list request holding the bank account and two include flags. A flag is written
 * as an element only when it differs from the default that the code leaves implied.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
    using System;
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;

   public class UbsBesrListTransactionRequest : AbstractTransactionRequest
   {
        public UbsBesrListTransactionRequest() { }

        public UbsBesrListTransactionRequest(string accountId, string bankId, string accountType, bool isUnreadIncluded, bool isReadIncluded, string transactionId) : base(transactionId)
        {
            UbsBesrListRq = new UbsBesrListRequest(accountId, bankId, accountType, isUnreadIncluded, isReadIncluded);
        }

   #region Xml Serializable Properties

            /// <summary>
        /// Gets or sets the ubs besr list object.
        /// </summary>
        /// <value>The ubs besr object contains the listing request.</value>
        [XmlElement(ElementName = "UBS.BESRLISTRQ")]
        public UbsBesrListRequest UbsBesrListRq
      {
         get;
         set;
      }
      #endregion
   }

   public class UbsBesrListRequest
   {
        public UbsBesrListRequest() { }

        /// <summary>
        /// XmlSerializer omits null string properties, so each flag element appears only when set.
        /// With unread true and read false, neither element is written; with unread false and read
        /// true, INCLUDEUNREAD is "N" and INCLUDEREAD is "Y".
        /// </summary>
        public UbsBesrListRequest(string accountId, string bankId, string accountType, bool isUnreadIncluded, bool isReadIncluded)
        {
            // The account id, bank id and account type are passed through unchanged to
            // BankAccount.
            BankAcctFrom = new BankAccount(accountId, bankId, accountType);

            if (isReadIncluded)
                UbsIncludeRead = "Y";
            if(!isUnreadIncluded)
                UbsIncludeUnread = "N";
        }

        #region Xml Serializable Properties

        [XmlElement(ElementName = "BANKACCTFROM")]
        public BankAccount BankAcctFrom { get; set; }

        [XmlElement(ElementName = "UBS.INCLUDEUNREAD")]
        public string UbsIncludeUnread { get; set; }

        [XmlElement(ElementName = "UBS.INCLUDEREAD")]
        public string UbsIncludeRead { get; set; }
        #endregion
    }
}
