namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
   using System;
   using System.Xml.Serialization;

   /// <summary>
   /// Transaction wrapper for a download reply, holding the status fields inherited from the base
   /// class and the file payload.
   /// </summary>
   public class UbsBesrDownloadTransactionResponse : AbstractTransactionResponse
   {

      #region Xml Serializable Properties

      /// <summary>
      /// Gets or sets the ubs besr download object.
      /// </summary>
      /// <value>The ubs besr object contains the download response.</value>
      [XmlElement(ElementName = "UBS.BESRDLRS")]
      public UbsBesrDownloadResponse UbsBesrDlRs 
      { 
         get; 
         set; 
      }
      #endregion
   }

   /// <summary>
   /// The requested file content comes back as a plain string in UBS.BESR, keyed by the same id
   /// used in the request.
   /// </summary>
   public class UbsBesrDownloadResponse
   {
		#region Xml Serializable Properties

      [XmlElement(ElementName = "UBS.BESRID")]
      public string UbsBesrId { get; set; }

      [XmlElement(ElementName = "UBS.BESR")]
      public string UbsBesr { get; set; }

		#endregion
   }
}
