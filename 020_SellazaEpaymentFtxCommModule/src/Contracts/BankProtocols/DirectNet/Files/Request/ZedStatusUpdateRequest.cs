/*
 * Request that reports the download status of a Zed file, serialized as a DxiRequest.
 * RequestContent holds a ZedStatusUpdateRequest element wrapping one ZedFile with name, status and
 * ID. The constructor stops at the parameters holder, so ZedFile must be assigned before its
 * fields can be set.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class ZedStatusUpdateRequest
    {
        public ZedStatusUpdateRequest()
        {
            Header = new Login.Header();
            RequestContent = new ZedStatusUpdateRequestContent();
            // ZedFile stays null here. If it is never assigned, no ZedFile element is written.
            RequestContent.ZedStatusUpdateRequestParams = new ZedStatusUpdateRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public ZedStatusUpdateRequestContent RequestContent { get; set; }      
    }

    public class ZedStatusUpdateRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "ZedStatusUpdateRequest")]
        public ZedStatusUpdateRequestParams ZedStatusUpdateRequestParams { get; set; }
    }

    public class ZedStatusUpdateRequestParams
    {
        /// <summary>
        /// This is a single object, not a list, so one request carries at most one file's status.
        /// </summary>
        [XmlElement(ElementName = "ZedFile")]
        public ZedFile ZedFile { get; set; }
    }

    public class ZedFile
    {
        [XmlElement(ElementName = "Filename")]
        public string FileName { get; set; }
        [XmlElement(ElementName = "DownloadStatus")]
        public string DownloadStatus { get; set; }
        [XmlElement(ElementName = "FileID")]
        public string FileId { get; set; }
    }
}
