/*
 * Turns the caller's values into DXI request objects. Each builder sets the header from vendor
 * application, version and language, stamps the local time, copies the transaction id and sets the
 * transaction family. It then fills only its own parameters. The three families share the pattern:
 * a list request carries the common fields alone, a file request adds file name and account
 * number, and a status update adds a file record marked successful.
 */
using System;
using System.Globalization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
    /// <summary>
    /// Builds the DXI request objects from the contract's settings (language, vendor application
    /// and version), the transaction id of the call and the values the login steps and file calls
    /// hand in. Every request carries the local time in the format of the payment upload and the
    /// transaction of its family: "login" for the login steps, "zed" for the ESR files and "mt940"
    /// for the statements. A received file is reported "successful", as EDocsHandler reports its
    /// documents. Filters the callers do not give stay unset and are not sent.
    /// </summary>
    public static class DxiConverter
    {
        /// <summary>
        /// Transaction family of all five login requests; the file and status requests use the two
        /// constants below.
        /// </summary>
        private const string LoginTransaction = "login";
        private const string ZedTransaction = "zed";
        private const string Mt940Transaction = "mt940";
        /// <summary>
        /// Every status update reports this value, so no method here can report a failed or partial
        /// download.
        /// </summary>
        private const string DownloadStatusSuccessful = "successful";

        /// <summary>
        /// User id goes into IdentId and password into Password. Argument order differs between
        /// builders: here language and vendor values come first and credentials last, while token,
        /// challenge and collection requests put their own value first. Every argument is a string
        /// except the indexes, so a swapped argument still compiles and silently fills the wrong
        /// field.
        /// </summary>
        public static LoginByUserIdAndPwdRequest GetLoginRequestByUserIdAndPwd(string languageCode, string vendorApp, string vendorVersion, string transactionId, string userId, string password)
        {
            var request = new LoginByUserIdAndPwdRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = LoginTransaction;
            request.RequestContent.LoginRequestParams.IdentId = userId;
            request.RequestContent.LoginRequestParams.Password = password;
            return request;
        }

        public static TokenSelectionRequest GetTokenSelectionRequest(int tokenIndex, string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new TokenSelectionRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = LoginTransaction;
            // Invariant culture keeps the output independent of the thread culture, so index 2 is
            // always sent as "2" and -1 as "-1".
            request.RequestContent.LoginRequestParams.TokenIndex = tokenIndex.ToString(CultureInfo.InvariantCulture);
            return request;
        }

        /// <summary>
        /// The secret is copied unchanged and is the only login parameter this request sets.
        /// </summary>
        public static LoginByChallengeRequest GetLoginByChallengeRequest(string secret, string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new LoginByChallengeRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = LoginTransaction;
            request.RequestContent.LoginRequestParams.Secret = secret;
            return request;
        }

        public static LoginByContractCollectionSelectionRequest GetLoginByContractCollectionSelectionRequest(int contractCollectionIndex, string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new LoginByContractCollectionSelectionRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = LoginTransaction;
            // Formatted the same way as the token index, with invariant culture.
            request.RequestContent.LoginRequestParams.ContractCollectionIndex = contractCollectionIndex.ToString(CultureInfo.InvariantCulture);
            return request;
        }

        public static LoginChangeInitialPasswordRequest GetLoginChangeInitialPasswordRequest(string languageCode, string vendorApp, string vendorVersion, string transactionId, string password, string newPassword)
        {
            var request = new LoginChangeInitialPasswordRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = LoginTransaction;
            request.RequestContent.LoginRequestParams.Password = password;
            // NewPassword1 and NewPassword2 both receive the single newPassword, so a request
            // built here always carries a matching pair.
            request.RequestContent.LoginRequestParams.NewPassword1 = newPassword;
            request.RequestContent.LoginRequestParams.NewPassword2 = newPassword;
            return request;
        }

        /// <summary>
        /// Carries only the common fields; no account, date or other filter is set.
        /// </summary>
        public static ZedGetFileListRequest GetZedGetFileListRequest(string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new ZedGetFileListRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = ZedTransaction;
            return request;
        }

        /// <summary>
        /// fileName and accountNumber come before the language and vendor values and are passed
        /// through with no formatting or check.
        /// </summary>
        public static ZedGetFileRequest GetZedGetFileRequest(string fileName, string accountNumber, string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new ZedGetFileRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = ZedTransaction;
            request.RequestContent.FileRequestParams.FileName = fileName;
            request.RequestContent.FileRequestParams.AccountNumber = accountNumber;
            return request;
        }

        /// <summary>
        /// fileId and fileName come last and in the reverse order of the ZedFile fields they fill.
        /// Swapping them at a call site compiles and goes unnoticed.
        /// </summary>
        public static ZedStatusUpdateRequest GetZedStatusUpdateRequest(string languageCode, string vendorApp, string vendorVersion, string transactionId, string fileId, string fileName)
        {
            var request = new ZedStatusUpdateRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = ZedTransaction;
            request.RequestContent.ZedStatusUpdateRequestParams.ZedFile = new ZedFile { FileName = fileName, FileId = fileId, DownloadStatus = DownloadStatusSuccessful };
            return request;
        }

        /// <summary>
        /// Same shape as the ZED list request, only with the mt940 family.
        /// </summary>
        public static MT940GetFileListRequest GetMT940GetFileListRequest(string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new MT940GetFileListRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = Mt940Transaction;
            return request;
        }

        public static MT940GetFileRequest GetMT940GetFileRequest(string fileName, string accountNumber, string languageCode, string vendorApp, string vendorVersion, string transactionId)
        {
            var request = new MT940GetFileRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = Mt940Transaction;
            request.RequestContent.FileRequestParams.FileName = fileName;
            request.RequestContent.FileRequestParams.AccountNumber = accountNumber;
            return request;
        }

        /// <summary>
        /// Same as the ZED status update: fileId before fileName, and the file is always reported
        /// successful.
        /// </summary>
        public static Mt940StatusUpdateRequest GetMt940StatusUpdateRequest(string languageCode, string vendorApp, string vendorVersion, string transactionId, string fileId, string fileName)
        {
            var request = new Mt940StatusUpdateRequest { Header = new Header(vendorApp, vendorVersion, languageCode) };
            request.RequestContent.ClientTimestamp = GetClientTimestamp();
            request.RequestContent.TransactionId = transactionId;
            request.RequestContent.Transaction = Mt940Transaction;
            request.RequestContent.Mt940StatusUpdateRequestParams.Mt940File = new Mt940File { FileName = fileName, FileId = fileId, DownloadStatus = DownloadStatusSuccessful };
            return request;
        }

        private static string GetClientTimestamp()
        {
            // Uses local time, not UTC, with a four-digit year, dots between the date parts and a
            // 24-hour clock, so seven past two in the afternoon reads 14:07:00. Each builder calls
            // this afresh, so requests built moments apart carry different stamps.
            return DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
