/*
 * Request for listing Zed files, serialized as a DxiRequest. Its RequestContent carries a
 * ZedGetFilelistRequest element with account-number and file-status filters. The constructor
 * creates the nested objects, and every string is left for the caller.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class ZedGetFileListRequest
    {
        public ZedGetFileListRequest()
        {
            Header = new Login.Header();
            RequestContent = new ZedGetFileListRequestContent();
            RequestContent.FileListRequestParams = new ZedGetFileListRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public ZedGetFileListRequestContent RequestContent { get; set; }      
    }

    public class ZedGetFileListRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        /// <summary>
        /// Filelist uses a lowercase l, unlike the class name. XML names are case-sensitive, so
        /// this exact spelling is what gets written.
        /// </summary>
        [XmlElement(ElementName = "ZedGetFilelistRequest")]
        public ZedGetFileListRequestParams FileListRequestParams { get; set; }
    }

    public class ZedGetFileListRequestParams
    {
        [XmlElement(ElementName = "AccountNumber")]
        public string AccountNumber { get; set; }
        [XmlElement(ElementName = "FileStatus")]
        public string FileStatus { get; set; }
    }
}
