/*
 * Models the XML request that asks for a list of electronic documents, serialized under a
 * DxiRequest root. The full constructor builds the tree from the top down. It makes a Header from
 * the vendor application, version and language, then a content block with the client timestamp,
 * the transaction ID, the fixed transaction name and a filter block. Only the document status
 * filter is set by the constructors. Every other filter stays null until assigned, and
 * XmlSerializer writes no element for a null string.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs
{
    [XmlRootAttribute(ElementName = "DxiRequest")]
    public class EDocsGetFileListRequest
    {

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object when reading
        /// XML. Header and RequestContent stay null unless their elements are present.
        /// </summary>
        public EDocsGetFileListRequest()
        {

        }

        public EDocsGetFileListRequest(string vendorApp, string vendorAppVersion, string languageCode,
            string clientTimestamp, string transactionId, string documentStatus)
        {
            Header = new Header(vendorApp, vendorAppVersion, languageCode);
            RequestContent = new EDocsGetFileListRequestContent(clientTimestamp, transactionId, documentStatus);

        }


        [XmlElement(ElementName = "Header")]
        public Header Header { get; set; }

        [XmlElement(ElementName = "RequestContent")]
        public EDocsGetFileListRequestContent RequestContent { get; set; }
    }

    public class EDocsGetFileListRequestContent
    {
        public EDocsGetFileListRequestContent()
        {

        }

        public EDocsGetFileListRequestContent(string clientTimestamp, string transactionId, string documentStatus)
        {
            ClientTimestamp = clientTimestamp;
            TransactionId = transactionId;
            // The transaction name is fixed to "edocs" and not taken from the caller, so every
            // request built through this constructor carries that value.
            Transaction = "edocs";
            FileListRequestParams = new EDocsGetFileListRequestParams(documentStatus);
        }

        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }

        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }

        /// <summary>
        /// The element name spells Filelist with a lower-case l, while the C# names use FileList.
        /// XML names are case-sensitive, so the ElementName string, not the property name, decides
        /// what goes on the wire.
        /// </summary>
        [XmlElement(ElementName = "EDocsGetFilelistRequest")]
        public EDocsGetFileListRequestParams FileListRequestParams { get; set; }
    }

    public class EDocsGetFileListRequestParams
    {
        public EDocsGetFileListRequestParams()
        {

        }

        public EDocsGetFileListRequestParams(string documentStatus)
        {
            DocumentStatus = documentStatus;
        }

        [XmlElement(ElementName = "AccountNumber")]
        public string AccountNumber { get; set; }

        [XmlElement(ElementName = "DocumentRecipient")]
        public string DocumentRecipient { get; set; }

        [XmlElement(ElementName = "DocumentGroup")]
        public string DocumentGroup { get; set; }

        [XmlElement(ElementName = "DocumentType")]
        public string DocumentType { get; set; }

        [XmlElement(ElementName = "DocumentStatus")]
        public string DocumentStatus { get; set; }

        [XmlElement(ElementName = "DocumentOwner")]
        public string DocumentOwner { get; set; }

        [XmlElement(ElementName = "DateOfIssueFrom")]
        public string DateOfIssueFrom { get; set; }

        [XmlElement(ElementName = "DateOfIssueTo")]
        public string DateOfIssueTo { get; set; }

        [XmlElement(ElementName = "AmountFrom")]
        public string AmountFrom { get; set; }

        [XmlElement(ElementName = "AmountTo")]
        public string AmountTo { get; set; }

        [XmlElement(ElementName = "Currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Writes every filter in a fixed order, each value in double quotes. string.Format turns
        /// null into empty text, so an unset filter shows as "". For example, with only
        /// DocumentStatus "S" set, the text has DocumentStatus = "S" and every other name followed
        /// by "".
        /// </summary>
        public override string ToString()
        {
            return string.Format("AccountNumber = \"{0}\" DocumentRecipient = \"{1}\" DocumentGroup = \"{2}\" DocumentType = \"{3}\" " +
                "DocumentStatus = \"{4}\" DocumentOwner = \"{5}\"  DateOfIssueFrom = \"{6}\" DateOfIssueTo = \"{7}\" AmountFrom = \"{8}\" AmountTo = \"{9}\" " +
                "Currency = \"{10}\"", AccountNumber, DocumentRecipient, DocumentGroup, DocumentType,
                DocumentStatus, DocumentOwner, DateOfIssueFrom, DateOfIssueTo, AmountFrom, AmountTo, Currency);
        }

    }
}
