/*
 * Request for downloading one MT940 file, serialized as a DxiRequest. Its RequestContent carries
 * an MT940DownloadFileRequest element with download option, account, file name and status. The
 * constructor builds the nested objects so callers can set the parameter strings directly. Values
 * left null are omitted from the XML.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class MT940GetFileRequest
    {
        public MT940GetFileRequest()
        {
            Header = new Login.Header();
            RequestContent = new MT940GetFileRequestContent();
            RequestContent.FileRequestParams = new MT940GetFileRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public MT940GetFileRequestContent RequestContent { get; set; }      
    }

    public class MT940GetFileRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        /// <summary>
        /// The element name MT940DownloadFileRequest is fixed here and is independent of the class
        /// name. Renaming the class leaves the XML unchanged, but editing this string changes it.
        /// </summary>
        [XmlElement(ElementName = "MT940DownloadFileRequest")]
        public MT940GetFileRequestParams FileRequestParams { get; set; }
    }

    public class MT940GetFileRequestParams
    {
        [XmlElement(ElementName = "DownloadOption")]
        public string DownloadOption { get; set; }
        [XmlElement(ElementName = "AccountNumber")]
        public string AccountNumber { get; set; }
        /// <summary>
        /// The property FileName is written as Filename. The attribute's casing is what goes on the
        /// wire.
        /// </summary>
        [XmlElement(ElementName = "Filename")]
        public string FileName { get; set; }
        [XmlElement(ElementName = "FileStatus")]
        public string FileStatus { get; set; }
    }
}
