/*
 * Builds the XML request for downloading electronic documents. The outer type serializes under a
 * DxiRequest root with a Header and a RequestContent, and the content holds the transaction
 * metadata plus a parameters element. The value-taking constructors hand their arguments down this
 * chain, so one call fills all three levels. The parameterless constructors are there because
 * XmlSerializer needs them, and they leave the nested objects and Transaction null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{
	[XmlRoot(ElementName = "DxiRequest")]
	public class EDocsDownloadFileRequest
	{
		public EDocsDownloadFileRequest()
		{
		    
		}

        /// <summary>
        /// Building both parts here means a request made this way always writes Header and
        /// RequestContent. The parameterless constructor leaves them null, and XmlSerializer then
        /// writes neither element.
        /// </summary>
        public EDocsDownloadFileRequest(string vendorApp, string vendorAppVersion, string languageCode, string clientTimestamp, string transactionId, string documentId, string recipientCif, string docIdChar, string modifyTicket)
        {
            Header = new Login.Header(vendorApp, vendorAppVersion, languageCode);
            RequestContent = new EDocsDownloadFileRequestContent(clientTimestamp, transactionId, documentId, recipientCif, docIdChar, modifyTicket);
        }

		[XmlElement(ElementName = "Header")]
		public Login.Header Header { get; set; }
		[XmlElement(ElementName = "RequestContent")]
		public EDocsDownloadFileRequestContent RequestContent { get; set; }
	}

	public class EDocsDownloadFileRequestContent
	{
        public EDocsDownloadFileRequestContent(string clientTimestamp, string transactionId, string documentId, string recipientCif, string docIdChar, string modifyTicket)
        {
            ClientTimestamp = clientTimestamp;
            TransactionId = transactionId;
            // Transaction is fixed to "edocs" only on this path. Content created with the
            // parameterless constructor has no Transaction until a caller assigns one.
            Transaction = "edocs";
            EDocsDownloadFileRequestParams = new EDocsDownloadFileRequestParams(documentId, recipientCif, docIdChar, modifyTicket);
        }

        public EDocsDownloadFileRequestContent()
        {
           
        }

		[XmlElement(ElementName = "ClientTimestamp")]
		public string ClientTimestamp { get; set; }
		[XmlElement(ElementName = "TransactionID")]
		public string TransactionId { get; set; }
		[XmlElement(ElementName = "Transaction")]
		public string Transaction { get; set; }
		[XmlElement(ElementName = "EDocsDownloadFileRequest")]
		public EDocsDownloadFileRequestParams EDocsDownloadFileRequestParams { get; set; }
	}

	public class EDocsDownloadFileRequestParams
	{
        public EDocsDownloadFileRequestParams()
        {
        }

        /// <summary>
        /// Each argument becomes a one-item list only when it is neither null nor empty. Otherwise
        /// its list stays null and no element is written for it. For example, documentId "A1" with
        /// an empty recipientCif gives one DocumentID element and no DocumentRecipient.
        /// </summary>
        public EDocsDownloadFileRequestParams(string documentId, string recipientCif, string docIdChar, string modifyTicket)
        {
            if (!string.IsNullOrEmpty(documentId))
            {
                DocumentIds = new List<string>();
                DocumentIds.Add(documentId);
            }

            if (!string.IsNullOrEmpty(recipientCif))
            {
                DocumentRecipients = new List<string>();
                DocumentRecipients.Add(recipientCif);
            }

            if (!string.IsNullOrEmpty(docIdChar))
            {
                DocIdChars = new List<string>();
                DocIdChars.Add(docIdChar);
            }

            if (!string.IsNullOrEmpty(modifyTicket))
            {
                ModifyTickets = new List<string>();
                ModifyTickets.Add(modifyTicket);
            }
        }

		/// <summary>
		/// XmlElement on a List writes one sibling element per item, with no wrapper. Extra values
		/// added to an existing list therefore repeat the element. A null list must be created
		/// before anything can be added.
		/// </summary>
		[XmlElement(ElementName = "DocumentRecipient")]
		public List<string> DocumentRecipients { get; set; }
		[XmlElement(ElementName = "DocumentID")]
		public List<string> DocumentIds { get; set; }
		[XmlElement(ElementName = "DocIdChar")]
		public List<string> DocIdChars { get; set; }
		[XmlElement(ElementName = "ModifyTicket")]
		public List<string> ModifyTickets { get; set; }
	}
}
