/*
 * Bundles the settings for one HTTP call, which the request-based overloads of IHttpWebRequest
 * take as input.
 */
namespace ZalviRia.ServiceContracts.Data
{
    using System.Net;
    using System.Text;

    public class XHttpWebRequestPar
    {
        /// <summary>
        /// Turns on auto redirect and Expect100Continue by default. Every other property starts as
        /// null, zero or false.
        /// </summary>
        public XHttpWebRequestPar()
        {
            AllowAutoRedirect = true;
            Expect100Continue = true;
        }

        public HttpMethod Method { get; set; }

        public string Url { get; set; }

        public string ProxyUrl { get; set; }

        public ICredentials ProxyCredentials { get; set; }

        public ICredentials HttpCredentials { get; set; }

        /// <summary>
        /// Nullable, so an unset timeout stays distinct from zero.
        /// </summary>
        public int? Timeout { get; set; }

        public string UserAgent { get; set; }

        public string Accept { get; set; }

        public string AcceptLanguage { get; set; }

        public string ContentType { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Raw certificate bytes, read together with CertificatePassword.
        /// </summary>
        public byte[] Certificate { get; set; }

        public string CertificatePassword { get; set; }

        public Encoding RequestEncoding { get; set; }

        public Encoding ResponseEncoding { get; set; }

        public bool AllowAutoRedirect { get; set; }

        /// <summary>
        /// Nullable, so callers can leave keep-alive unset.
        /// </summary>
        public bool? KeepAlive { get; set; }

        public string ProtocolVersion { get; set; }

        public int? ConnectionLimit { get; set; }

        public bool Expect100Continue { get; set; }
    }
}
