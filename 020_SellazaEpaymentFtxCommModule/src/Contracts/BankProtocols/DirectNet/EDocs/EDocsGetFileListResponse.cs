/*
 * Models the XML reply to a document-list request, read by XmlSerializer from a DxiResponse root.
 * The reply holds a transaction result and a content block. That block has the server timestamp
 * plus the TransactionID and Transaction elements named as in the request, and a wrapper holding
 * the repeated list entries. Every entry field, dates and amounts included, is kept as the raw
 * element text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{

    [XmlRootAttribute(ElementName = "DxiResponse")]
    public class EDocsGetFileListResponse
    {
        [XmlElement(ElementName = "TransactionResult")]
        public TransactionResultType TransactionResult { get; set; }

        [XmlElement(ElementName = "ResponseContent")]
        public EDocsGetFileListResponseContentType ResponseContent { get; set; }

    }

    public class EDocsGetFileListResponseContentType
    {
        [XmlElement(ElementName = "ServerTimestamp")]
        public string ServerTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        /// <summary>
        /// This uses the same Filelist spelling as the request element. If the name in the reply
        /// differs, even only in case, XmlSerializer skips the element and this property stays
        /// null.
        /// </summary>
        [XmlElement(ElementName = "EDocsGetFilelistResponse")]
        public EDocsGetFilelistResponseEntries EDocsGetFilelistResponseEntries { get; set; }

    }

    public class EDocsGetFilelistResponseEntries
    {
        /// <summary>
        /// Entries are repeated EDocsFileListEntry elements placed directly inside the wrapper,
        /// with no further nesting.
        /// </summary>
        [XmlElement(ElementName = "EDocsFileListEntry")]
        public List<EDocsFileListEntryType> EDocsFileListEntries { get; set; }
    }


    public class EDocsFileListEntryType
    {

        /// <summary>
        /// DocumentID and ModifyTicket use the same element names as the fields of an EDocsFile
        /// entry in the status update request.
        /// </summary>
        [XmlElement(ElementName = "DocumentID")]
        public string DocumentId { get; set; }

        [XmlElement(ElementName = "OwnerCif")]
        public string OwnerCif { get; set; }

        [XmlElement(ElementName = "AccountNumber")]
        public string AccountNumber { get; set; }

        [XmlElement(ElementName = "RecipientCif")]
        public string RecipientCif { get; set; }

        [XmlElement(ElementName = "Importance")]
        public string Importance { get; set; }

        [XmlElement(ElementName = "DocumentType")]
        public string DocumentType { get; set; }

        [XmlElement(ElementName = "Filename")]
        public string Filename { get; set; }

        [XmlElement(ElementName = "DateofIssue")]
        public string DateofIssue { get; set; }

        [XmlElement(ElementName = "DocumentStatus")]
        public string DocumentStatus { get; set; }

        [XmlElement(ElementName = "Currency")]
        public string Currency { get; set; }

        [XmlElement(ElementName = "Amount")]
        public string Amount { get; set; }

        [XmlElement(ElementName = "DocIdChar")]
        public string DocIdChar { get; set; }

        [XmlElement(ElementName = "ModifyTicket")]
        public string ModifyTicket { get; set; }

    }

}
