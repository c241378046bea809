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
        /// A failure is written to logFile before it is thrown on. reqMillisecsTimeout is how long
        /// the answer is waited for (-1 for HttpWebRequest's default).
        /// </summary>
        public void Post(string protocol, string dns, int port, string path, string requestXml, out string responseXml, int reqMillisecsTimeout, string logFile)
        {
            try
            {
                this.Post(protocol, dns, port, path, requestXml, out responseXml, reqMillisecsTimeout);
            }
            catch (Exception ex)
            {
                ClassLogger.WriteLog(string.Format("POST {0}://{1}:{2}/{3} failed: {4}", protocol, dns, port, path, ex.Message), logFile);
                throw;
            }
        }
    }
}
