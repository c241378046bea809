/*
 * Deserialization targets for a BESR file-list response: the transaction response wraps a list
 * response that holds the account and one entry per listed file. Every field is read as a string,
 * so dates, counts and amounts need parsing by the caller.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;

   public class UbsBesrListTransactionResponse : AbstractTransactionResponse
   {
      #region Xml Serializable Properties

      /// <summary>
      /// Gets or sets the ubs besr list object.
      /// </summary>
      /// <value>The ubs besr object contains the listing.</value>
      [XmlElement(ElementName = "UBS.BESRLISTRS")]
      public UbsBesrListResponse UbsBesrListRs 
      { 
         get; 
         set; 
      }
      #endregion
   }

   public class UbsBesrListResponse
   {
        #region Xml Serializable Properties

        [XmlElement(ElementName = "BANKACCTFROM")]
        public BankAccount BankAcctFrom { get; set; }

        /// <summary>
        /// Because XmlElement is on a List, each repeated UBS.BESRINFO element becomes one item,
        /// with no wrapping element around them.
        /// </summary>
        [XmlElement(ElementName = "UBS.BESRINFO")]
        public List<UbsBesrInfo> UbsBesrInfoList { get; set; }

      #endregion
   }

    public class UbsBesrInfo
    {
        #region Xml Serializable Properties

        /// <summary>
        /// This uses the same UBS.BESRID element as UbsBesrDownloadRequest, so a listed id can be
        /// passed to a download request as it is.
        /// </summary>
        [XmlElement(ElementName = "UBS.BESRID")]
        public string UbsBesrId { get; set; }

        [XmlElement(ElementName = "UBS.FILENAME")]
        public string UbsFileName { get; set; }

        /// <summary>
        /// The dates stay raw text, so no date format is checked or applied here.
        /// </summary>
        [XmlElement(ElementName = "DTSTART")]
        public string DtStart { get; set; }

        [XmlElement(ElementName = "DTEND")]
        public string DtEnd { get; set; }

        [XmlElement(ElementName = "UBS.NINSTS")]
        public string UbsNinsts { get; set; }

        /// <summary>
        /// The amount is kept as text alongside CURDEF, so no numeric or culture parsing happens
        /// during deserialization.
        /// </summary>
        [XmlElement(ElementName = "TOTALAMT")]
        public string TotalAmt { get; set; }

        [XmlElement(ElementName = "CURDEF")]
        public string CurDef { get; set; }
        #endregion
    }
}
