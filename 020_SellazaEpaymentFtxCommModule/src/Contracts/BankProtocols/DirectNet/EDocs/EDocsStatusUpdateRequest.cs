/*
 * Models the XML request that reports a download status for documents, under the same DxiRequest
 * root as the list request. The full constructor passes its values down three levels. First comes
 * a Header from the vendor and language values. Next is a content block with the timestamp, the
 * transaction ID and the fixed name "edocs". Last is a parameter block whose list pairs a
 * recipient and a document ID with a download status and a modify ticket.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{
    [XmlRootAttribute(ElementName = "DxiRequest")]
    public class EDocsStatusUpdateRequest
    {

        /// <summary>
        /// XmlSerializer creates the object through this constructor. Header and RequestContent
        /// stay null until they are assigned or read.
        /// </summary>
        public EDocsStatusUpdateRequest()
        {

        }

        public EDocsStatusUpdateRequest(string vendorApp, string vendorAppVersion, string languageCode,
            string clientTimestamp, string transactionId,
            string documentRecipient, string documentId, string downloadStatus,
            string modifyTicket)
        {
            Header = new Header(vendorApp, vendorAppVersion, languageCode);
            RequestContent = new EDocsStatusUpdateRequestContent(clientTimestamp, transactionId, documentRecipient,
                documentId, downloadStatus, modifyTicket);

        }

        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }

        [XmlElement(ElementName = "RequestContent")]
        public EDocsStatusUpdateRequestContent RequestContent { get; set; }
    }

    public class EDocsStatusUpdateRequestContent
    {
        public EDocsStatusUpdateRequestContent()
        {

        }

        public EDocsStatusUpdateRequestContent(string clientTimestamp, string transactionId,
            string documentRecipient, string documentId, string downloadStatus,
            string modifyTicket)
        {
            ClientTimestamp = clientTimestamp;
            TransactionId = transactionId;
            Transaction = "edocs";
            EDocsStatusUpdateRequestParams = new EDocsStatusUpdateRequestParams(documentRecipient,
                documentId, downloadStatus, modifyTicket);
        }

        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }

        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }

        /// <summary>
        /// This element is what sets the request apart from the list request, since both share the
        /// DxiRequest root and the "edocs" transaction name.
        /// </summary>
        [XmlElement(ElementName = "EDocsStatusUpdateRequest")]
        public EDocsStatusUpdateRequestParams EDocsStatusUpdateRequestParams { get; set; }
    }

    public class EDocsStatusUpdateRequestParams
    {
        public EDocsStatusUpdateRequestParams()
        {

        }

        public EDocsStatusUpdateRequestParams(string documentRecipient,
            string documentId, string downloadStatus,
            string modifyTicket)
        {
            // The constructor always starts the list with exactly one entry built from its
            // arguments. Entries added to EDocsFiles later each become another EDocsFile element.
            EDocsFiles = new List<EDocsFileTypeUpdate>();
            EDocsFiles.Add(new EDocsFileTypeUpdate(documentRecipient, documentId, downloadStatus,
                modifyTicket));
        }

        /// <summary>
        /// The download reply also uses the element name EDocsFile, but there it maps to
        /// EDocsFileType, which holds a name and content instead of these four fields.
        /// </summary>
        [XmlElement(ElementName = "EDocsFile")]
        public List<EDocsFileTypeUpdate> EDocsFiles { get; set; }

    }

    public class EDocsFileTypeUpdate
    {
        public EDocsFileTypeUpdate()
        {

        }

        public EDocsFileTypeUpdate(string documentRecipient,
            string documentId, string downloadStatus,
            string modifyTicket)
        {
            DocumentRecipient = documentRecipient;
            DocumentId = documentId;
            DownloadStatus = downloadStatus;
            ModifyTicket = modifyTicket;
        }

        [XmlElement(ElementName = "DocumentRecipient")]
        public string DocumentRecipient { get; set; }

        [XmlElement(ElementName = "DocumentID")]
        public string DocumentId { get; set; }

        [XmlElement(ElementName = "DownloadStatus")]
        public string DownloadStatus { get; set; }

        [XmlElement(ElementName = "ModifyTicket")]
        public string ModifyTicket { get; set; }
    }

}
