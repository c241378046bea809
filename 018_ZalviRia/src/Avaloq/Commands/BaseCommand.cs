/*
 * Base for commands that reach the server with two session cookies and, optionally, a client
 * certificate. Each Build method puts both cookies into a new CookieContainer, and the certificate
 * overloads also attach the certificate. Subclasses send their request in ExecuteCommand through a
 * supplied HttpClient.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Avaloq.Commands
{
    public abstract class BaseCommand
    {
        /// <summary>
        /// CookieContainer.Add rejects a null cookie, so both cookies must be set before any Build
        /// method runs.
        /// </summary>
        public Cookie AuthenticationCookie;
        public Cookie XRSFCookie;
        public string COMMAND_URL;

        public ILogger Logger;

        public abstract Task<IAvaloqResult> ExecuteCommand(HttpClient client);

        /// <summary>
        /// Goes through the virtual one-argument overload, so a subclass override of it runs before
        /// the certificate is added.
        /// </summary>
        public virtual WebRequestHandler BuildRequest(string baseUrl, X509Certificate2 certificate)
        {
            var handler = BuildRequest(baseUrl);
            handler.ClientCertificates.Add(certificate);
            return handler;
        }

        public virtual WebRequestHandler BuildRequest(string baseUrl)
        {
            var handler = new WebRequestHandler();
            handler.CookieContainer = new CookieContainer();
            handler.CookieContainer.Add(AuthenticationCookie);
            handler.CookieContainer.Add(XRSFCookie);
            return handler;
        }

        public virtual HttpWebRequest BuildHttpRequest(string baseUrl, X509Certificate2 certificate)
        {
            HttpWebRequest webrequest = (HttpWebRequest)HttpWebRequest.Create(baseUrl);
            webrequest.CookieContainer = new CookieContainer();
            webrequest.CookieContainer.Add(AuthenticationCookie);
            webrequest.CookieContainer.Add(XRSFCookie);
            webrequest.ClientCertificates.Add(certificate);
            return webrequest;
        }

    }
}
