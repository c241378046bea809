using System;
using ZalviRia;

namespace NorviVo
{
    /// <summary>
    /// Sends an EBICS request to the bank and returns its answer, through 018's XHttpWebRequest.
    /// </summary>
    class ClassHttp : XHttpWebRequest
    {
        /// <summary>
        /// A failure is written to logFile before it is thrown on. reqMillisecsTimeout (-1 for the
        /// default) is not applied: 018's Post waits as long as HttpWebRequest does by default.
        /// </summary>
        public void Post(string protocol, string dns, int port, string path, string requestXml, out string responseXml, int reqMillisecsTimeout, string logFile)
        {
            try
            {
                this.Post(protocol, dns, port, path, requestXml, out responseXml);
            }
            catch (Exception ex)
            {
                ClassLogger.WriteLog(string.Format("POST {0}://{1}:{2}/{3} failed: {4}", protocol, dns, port, path, ex.Message), logFile);
                throw;
            }
        }
    }
}
