/*
 * Request for listing MT940 files, serialized as a DxiRequest. Its RequestContent carries an
 * MT940GetFilelistRequest element with account-number and file-status filters. The constructor
 * creates the nested header, content and parameter objects, leaving every string for the caller to
 * fill.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request
{
    [XmlRoot(ElementName = "DxiRequest")]
    public class MT940GetFileListRequest
    {
        public MT940GetFileListRequest()
        {
            Header = new Login.Header();
            RequestContent = new MT940GetFileListRequestContent();
            RequestContent.FileListRequestParams = new MT940GetFileListRequestParams();
        }

        [XmlElement(ElementName = "Header")]
        public Login.Header Header { get; set; }
        [XmlElement(ElementName = "RequestContent")]
        public MT940GetFileListRequestContent RequestContent { get; set; }      
    }

    public class MT940GetFileListRequestContent
    {
        [XmlElement(ElementName = "ClientTimestamp")]
        public string ClientTimestamp { get; set; }
        [XmlElement(ElementName = "TransactionID")]
        public string TransactionId { get; set; }
        [XmlElement(ElementName = "Transaction")]
        public string Transaction { get; set; }
        /// <summary>
        /// Filelist is spelled with a lowercase l here, unlike the class name. XML names are
        /// case-sensitive, so the element string, not the property name, decides what is sent.
        /// </summary>
        [XmlElement(ElementName = "MT940GetFilelistRequest")]
        public MT940GetFileListRequestParams FileListRequestParams { get; set; }
    }

    public class MT940GetFileListRequestParams
    {
        [XmlElement(ElementName = "AccountNumber")]
        public string AccountNumber { get; set; }
        [XmlElement(ElementName = "FileStatus")]
        public string FileStatus { get; set; }
    }
}
