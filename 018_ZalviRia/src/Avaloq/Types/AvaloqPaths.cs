namespace ZalviRia.Avaloq.Types
{
    /// <summary>
    /// Where the bank's services stand below its base URL.
    /// </summary>
    public static class AvaloqPaths
    {
        /// <summary>
        /// The authenticator SOAP service.
        /// </summary>
        public const string Authenticator = "/authen/AuthenticatorService";

        /// <summary>
        /// Payment file upload (multipart form data, "adviceOption" and "data").
        /// </summary>
        public const string Upload = "/ebanking/api/payment/upload";

        /// <summary>
        /// Download of one file type (MT940, ESR or EDOC); the filters go into the query.
        /// </summary>
        public const string Download = "/ebanking/api/download/";
    }
}
