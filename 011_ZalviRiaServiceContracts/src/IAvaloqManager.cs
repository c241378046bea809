namespace ZalviRia.ServiceContracts
{
    using System;
    using System.Threading.Tasks;

    public interface IAvaloqManager
    {
        /// <summary>
        /// The delegate receives a message, an int and an object array, and returns a Task of bool.
        /// </summary>
        void SetLogDelegate(Func<string, int, object[], Task<bool>> LogDelegate);

        /// <summary>
        /// Certificate file path and its password used for the bank connection.
        /// </summary>
        void SetCertificateData(string path, string password);
        void SetBaseUrl(string url);
        string GetExecutingPath();

        /// <summary>
        /// Set Proxy IP (string.empty if its empty) 
        /// Set Raw Proxy PORT (string.empty if its empty)
        /// Set Proxy Login username (string.empty if its empty)
        /// Set Proxy Login password (string.empty if its empty) 
        /// </summary>
        void SetUpProxy(string proxyIp, string proxyPort, string proxyUser, string proxyPassword);

        /// <summary>
        /// login to avaloq
        /// 
        /// SET UserName
        /// SET Password
        /// </summary>
        Task<IAvaloqResult> DoLogin(string username, string password, ILogger logger);
        /// <summary>
        /// Partial login can ask the user to choose via the input handler; batchLogId ties that
        /// prompt to one batch.
        /// </summary>
        Task<IAvaloqResult> DoPartialLogin(string username, string passwords, ILogger logger, IUserInputHandler userInputHandler, Guid batchLogId);
        /// <summary>
        /// requiredChallengeType is the challenge type the previous result reported in
        /// RequiredChallengeType.
        /// </summary>
        Task<IAvaloqResult> SubmitMTan(string mTan, ILogger logger, int requiredChallengeType);
        Task<IAvaloqResult> UploadFile(string dtaFilePath, string adviceOption, ILogger logger, string language);
        /// <summary>
        /// Same upload as the path overload, but from bytes already in memory.
        /// </summary>
        Task<IAvaloqResult> UploadFile(byte[] fileContents, string adviceOption, ILogger logger, string language);
        /// <summary>
        /// This overload also takes a path where the bank's response file is written.
        /// </summary>
        Task<IAvaloqResult> UploadFile(byte[] fileContents, string adviceOption, string responseFilePath, ILogger logger, string language);
        /// <summary>
        /// The downloaded file is written to downloadFullPath; dates and account select what is
        /// fetched.
        /// </summary>
        Task<IAvaloqResult> DownloadFile(string fileType, string dateFrom, string dateTo, string afpLang, string accountNumber, ILogger logger, string downloadFullPath);
        void Logout(ILogger logger);
    }
}
