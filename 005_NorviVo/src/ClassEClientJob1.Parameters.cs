/*
 * Lets callers mark a job as local and read back its outcome. It also looks up optional settings
 * in the job's FTXPARAM XML, which is taken from the modem ini text.
 */
using NorviVo.RenvonorPartnerEbics1;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// Once set, SaveJobResult stores nothing and the final wait in Execute skips the native
        /// job-state polling.
        /// </summary>
        internal void SetJobToLocalJob()
        {
            this.localJob_doNotSave = true;
        }

        /// <summary>
        /// Returns execution result information
        /// </summary>
        /// <param name="success">Job successful (true) resp. error.</param>
        /// <param name="gotData">True if data was returned.</param>
        /// <param name="errMsg">EBICS error code or technical error  message</param>
        internal void GetResultParams(out bool success, out bool gotData, out string errMsg)
        {
            success = this.success;
            // nodata is inverted here, so gotData is true only when a transfer reported data.
            gotData = !this.nodata;
            errMsg = this.errMsg;
        }

        /// <summary>
        /// Returns the "value" attribute of the first element named nodeName, for example "30" for
        /// nodeName "Timeout" in "&lt;p&gt;&lt;Timeout value="30"/&gt;&lt;/p&gt;". It falls back to
        /// defaultValue when the entry is missing or blank, the tag is absent, or the tag has no
        /// value attribute. Malformed XML throws XmlException from LoadXml.
        /// </summary>
        internal string GetValueFromParameters(string nodeName, string defaultValue)
        {
            string ftxParam;
            this.GetFtxParam(this.jobNr, this.modemIniString, out ftxParam);

            if (string.IsNullOrWhiteSpace(ftxParam))
            {
                return defaultValue;
            }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(ftxParam);
            System.Xml.XmlNodeList nodeByeName = doc.GetElementsByTagName(nodeName);
            if (nodeByeName.Count == 0)
            {
                return defaultValue;
            }

            if (!((System.Xml.XmlElement)nodeByeName[0]).HasAttribute("value"))
            {
                return defaultValue;
            }

            return ((System.Xml.XmlElement)nodeByeName[0]).GetAttribute("value");
        }
    }
}
