/*
 * Sends HTTP requests by verb. Most overloads are async and return an XHttpWebResponse; the two
 * void ones give back the body through an out parameter.
 */
namespace ZalviRia.ServiceContracts
{
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts.Data;

    public interface IHttpWebRequest
    {
        Task<XHttpWebResponse> Post(XHttpWebRequestPar request);

        Task<XHttpWebResponse> PostWithCustomHttpCodes(XHttpWebRequestPar request);

        void Get(string URL, string vars, out string responseText);

        Task<XHttpWebResponse> Get(string url, string vars);

        Task<XHttpWebResponse> Get(XHttpWebRequestPar request);

        /// <summary>
        /// This Post builds its target from separate protocol, dns, port and pathValue parts
        /// instead of one URL.
        /// </summary>
        void Post(string protocol, string dns, int port, string pathValue, string buffer, out string responseText);

        Task<XHttpWebResponse> Put(XHttpWebRequestPar request);

        Task<XHttpWebResponse> Delete(string url);

        Task<XHttpWebResponse> Delete(XHttpWebRequestPar request);
    }
}
