/*
 * Builds a request to download one BESR file by its id. The transaction wrapper hands the
 * transaction id to its base class and nests a request that carries only the BESR id. The
 * parameterless constructors let XmlSerializer create instances.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr
{
   using System;
   using System.Xml.Serialization;

   public class UbsBesrDownloadTransactionRequest : AbstractTransactionRequest
   {
      public UbsBesrDownloadTransactionRequest() { }

      /// <summary>
      /// The transaction id comes first here, the reverse of the (besrId, transactionId) order of
      /// the message-set constructor that calls it.
      /// </summary>
      public UbsBesrDownloadTransactionRequest(string transactionId, string besrId) : base(transactionId)
      {
            UbsBesrDlRq = new UbsBesrDownloadRequest(besrId);
      }

      #region Xml Serializable Properties

      /// <summary>Gets or sets the ubs besr download object.</summary>
      /// <value>The ubs besr object contains the download request.</value>
      [XmlElement(ElementName = "UBS.BESRDLRQ")]
      public UbsBesrDownloadRequest UbsBesrDlRq
      {
         get;
         set;
      }

      #endregion
   }

   public class UbsBesrDownloadRequest
   {
      public UbsBesrDownloadRequest() { }

      public UbsBesrDownloadRequest(string besrId)
      {
         UbsBesrId = besrId;
      }

		#region Xml Serializable Properties

      [XmlElement(ElementName = "UBS.BESRID")]
      public string UbsBesrId { get; set; }

		#endregion
   }
}
