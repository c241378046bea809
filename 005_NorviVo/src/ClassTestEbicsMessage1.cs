using System.Xml;
using ZalviRia;

namespace NorviVo
{
    /// <summary>
    /// Schema check of an EBICS message for tests; 018's XEbicsTestManager does it, against the
    /// namespace of the message's own root element.
    /// </summary>
    class ClassTestEbicsMessage1 : XEbicsTestManager
    {
        private readonly string ebicsMessage;

        public ClassTestEbicsMessage1(string ebicsMessage) : base(ebicsMessage)
        {
            this.ebicsMessage = ebicsMessage;
        }

        public bool AnalyseMessage()
        {
            if (!this.IsClassTestEbicsMessage1Active())
            {
                return true;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(this.ebicsMessage);
            return this.AnalyseMessage(doc.DocumentElement.NamespaceURI);
        }
    }
}
