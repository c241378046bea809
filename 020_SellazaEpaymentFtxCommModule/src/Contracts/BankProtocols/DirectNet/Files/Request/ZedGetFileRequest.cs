/*
 * Request for downloading one Zed file, serialized as a DxiRequest. Its RequestContent carries a
 * ZedDownloadFileRequest element with download option, account, file name and status. The
 * constructor builds the nested objects so callers assign the strings directly. Null values are
 * left out of the XML.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class ZedGetFileRequest
    {
        public ZedGetFileRequest()
        {
            Header = new Login.Header();
            RequestContent = new ZedGetFileRequestContent();
            RequestContent.FileRequestParams = new ZedGetFileRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public ZedGetFileRequestContent RequestContent { get; set; }      
    }

    public class ZedGetFileRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        /// <summary>
        /// The element name ZedDownloadFileRequest is fixed here, independent of the class name.
        /// Changing this string changes the XML that is sent.
        /// </summary>
        [XmlElement(ElementName = "ZedDownloadFileRequest")]
        public ZedGetFileRequestParams FileRequestParams { get; set; }
    }

    public class ZedGetFileRequestParams
    {
        [XmlElement(ElementName = "DownloadOption")]
        public string DownloadOption { get; set; }
        [XmlElement(ElementName = "AccountNumber")]
        public string AccountNumber { get; set; }
        /// <summary>
        /// The property FileName is written as Filename.
        /// </summary>
        [XmlElement(ElementName = "Filename")]
        public string FileName { get; set; }
        [XmlElement(ElementName = "FileStatus")]
        public string FileStatus { get; set; }
    }
}
