/*
 * Request that reports the download status of an MT940 file, serialized as a DxiRequest.
 * RequestContent holds an MT940StatusUpdateRequest element, which wraps one MT940File element with
 * name, status and ID. The constructor creates everything down to the parameters holder but not
 * the file record, so a caller must assign Mt940File before the status fields can be set.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class Mt940StatusUpdateRequest
    {
        public Mt940StatusUpdateRequest()
        {
            Header = new Login.Header();
            RequestContent = new Mt940StatusUpdateRequestContent();
            // Mt940File stays null here. If it is never assigned, no MT940File element is written.
            RequestContent.Mt940StatusUpdateRequestParams = new Mt940StatusUpdateRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public Mt940StatusUpdateRequestContent RequestContent { get; set; }      
    }

    public class Mt940StatusUpdateRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        [XmlElement(ElementName = "MT940StatusUpdateRequest")]
        public Mt940StatusUpdateRequestParams Mt940StatusUpdateRequestParams { get; set; }
    }

    public class Mt940StatusUpdateRequestParams
    {
        /// <summary>
        /// This is a single object, not a list, so one request carries at most one file's status.
        /// </summary>
        [XmlElement(ElementName = "MT940File")]
        public Mt940File Mt940File { get; set; }
    }

    public class Mt940File
    {
        [XmlElement(ElementName = "Filename")]
        public string FileName { get; set; }
        [XmlElement(ElementName = "DownloadStatus")]
        public string DownloadStatus { get; set; }
        /// <summary>
        /// FileId is written as FileID.
        /// </summary>
        [XmlElement(ElementName = "FileID")]
        public string FileId { get; set; }
    }
}
