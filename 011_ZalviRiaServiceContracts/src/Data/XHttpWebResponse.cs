/*
 * Carries an HTTP call's result for IHttpWebRequest: body text, redirect target, status code and
 * text dumps of the exchange.
 */
namespace ZalviRia.ServiceContracts.Data
{
    using System.Net;

    public class XHttpWebResponse
    {
        public string XmlData { get; set; }
        public string RedirectUrl { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string HttpDump { get; set; }
        public string RequestDump { get; set; }
        public string ResponseDump { get; set; }
    }
}
