/*
 * Envelope for DirectNet requests: a RequestType, a log id string, one property per login step and
 * per file list, download, upload or status-update request, and a System.Net CookieCollection.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request;
using System.Net;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet
{
    /// <summary>
    /// General request to DirectNet
    /// </summary>
    public class DxiRequest
    {
        /// <summary>
        /// LogGuid is a plain string, not a Guid, so nothing here checks its format.
        /// </summary>
        public string LogGuid { get; set; }
        public RequestType Type { get; set; }
        /// <summary>
        /// The login properties cover user id with password, token selection, challenge, initial
        /// password change and contract collection selection.
        /// </summary>
        public LoginByUserIdAndPwdRequest LoginByUserIdAndPwd { get; set; }
        public TokenSelectionRequest TokenSelectionRequest { get; set; }
        public LoginByChallengeRequest LoginByChallenge { get; set; }
        public LoginChangeInitialPasswordRequest LoginChangeInitialPassword { get; set; }
        public LoginByContractCollectionSelectionRequest LoginByContractCollectionSelection { get; set; }
        /// <summary>
        /// The Esr file list, file and status-update properties use the Zed request types.
        /// </summary>
        public ZedGetFileListRequest DownloadEsrFileList { get; set; }
        public MT940GetFileListRequest DownloadMT940FileList { get; set; }
        public ZedGetFileRequest DownloadEsrFile { get; set; }
        public MT940GetFileRequest DownloadMT940File { get; set; }
        public DtaUploadFileRequest DtaUploadFileRequest { get; set;}
        public Mt940StatusUpdateRequest Mt940StatusUpdateRequest { get; set;}
        public ZedStatusUpdateRequest EsrStatusUpdateRequest { get; set; }
        /// <summary>
        /// Assigning Cookies stores a reference, so the setter and this request share one
        /// collection object.
        /// </summary>
        public CookieCollection Cookies { get; set; }
    }
}
