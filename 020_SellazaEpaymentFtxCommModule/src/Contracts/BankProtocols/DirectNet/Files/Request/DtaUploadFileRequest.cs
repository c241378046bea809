/*
 * Request for uploading DTA content, serialized under the DxiRequest root. Its RequestContent
 * holds a DtaUploadFileRequest element with the alias, content, advice and execution types and the
 * file name. The constructor creates the header, content and parameter objects up front, so
 * callers only assign strings. Every string starts null, and XmlSerializer omits any element whose
 * value stays null, including Transaction, ClientTimestamp and TransactionID.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class DtaUploadFileRequest
    {
        /// <summary>
        /// Without this setup, assigning RequestContent.DtaUploadFileRequestParams.Alias on a new
        /// instance would throw NullReferenceException.
        /// </summary>
        public DtaUploadFileRequest()
        {
            Header = new Login.Header();
            RequestContent = new DtaUploadFileRequestContent();
            RequestContent.DtaUploadFileRequestParams = new DtaUploadFileRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public DtaUploadFileRequestContent RequestContent { get; set; }      
    }

    public class DtaUploadFileRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "DtaUploadFileRequest")]
        public DtaUploadFileRequestParams DtaUploadFileRequestParams { get; set; }
    }

    public class DtaUploadFileRequestParams
    {
        [XmlElement(ElementName = "Alias")]
        public string Alias { get; set; }
        /// <summary>
        /// DtaContent is written as one text element. XmlSerializer escapes XML-special characters,
        /// but nothing here encodes or checks the content.
        /// </summary>
        [XmlElement(ElementName = "DtaContent")]
        public string DtaContent { get; set; }
        [XmlElement(ElementName = "DtaAdviceType")]
        public string DtaAdviceType { get; set; }
        [XmlElement(ElementName = "DtaExecutionType")]
        public string DtaExecutionType { get; set; }
        [XmlElement(ElementName = "Filename")]
        public string Filename { get; set; }
    }
}
