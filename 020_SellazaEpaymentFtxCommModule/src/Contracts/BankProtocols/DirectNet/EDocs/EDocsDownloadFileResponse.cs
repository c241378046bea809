/*
 * Target shape for reading a DxiResponse to an electronic-document download: a TransactionResult
 * plus a ResponseContent that carries the server timestamp, the transaction echo and the download
 * parameters.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{
	[XmlRoot(ElementName = "DxiResponse")]
	public class EDocsDownloadFileResponse
	{
		[XmlElement(ElementName = "TransactionResult")]
		public TransactionResultType TransactionResult { get; set; }
		[XmlElement(ElementName = "ResponseContent")]
		public EDocsDownloadFileResponseContentType ResponseContent { get; set; }
	}

	public class EDocsDownloadFileResponseContentType
	{
		/// <summary>
		/// Timestamp and ID stay as raw strings and nothing here parses them. Any element missing
		/// from the XML leaves its property null.
		/// </summary>
		[XmlElement(ElementName = "ServerTimestamp")]
		public string ServerTimestamp { get; set; }
		[XmlElement(ElementName = "TransactionID")]
		public string TransactionId { get; set; }
		[XmlElement(ElementName = "Transaction")]
		public string Transaction { get; set; }
		[XmlElement(ElementName = "EDocsDownloadFileResponse")]
		public EDocsDownloadFileResponseParams EDocsDownloadFileResponseParams { get; set; }
	}
}
