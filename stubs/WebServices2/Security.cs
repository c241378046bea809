// Stand-in for the WSE 2.0 security header (Microsoft.Web.Services2): writes the wsse:Security
// element of a request with its username tokens and a wsu:Timestamp (OASIS WS-Security 1.0).
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Web.Services2.Security.Tokens;

namespace Microsoft.Web.Services2.Security
{
    /// <summary>
    /// Builds the wsse:Security header element marked soap:mustUnderstand="1", with the
    /// wsu:Timestamp always first and then each username token in list order. All of them share the
    /// one `now` passed in, with Expires set TtlInSeconds after Created.
    /// </summary>
    public class Security
    {
        internal const string SecextNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        internal const string UtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        private List<UsernameToken> tokens = new List<UsernameToken>();
        private Timestamp timestamp = new Timestamp();

        public List<UsernameToken> Tokens
        {
            get { return tokens; }
        }

        public Timestamp Timestamp
        {
            get { return timestamp; }
        }

        internal XmlElement GetXml(XmlDocument document, DateTime now)
        {
            XmlElement security = document.CreateElement("wsse", "Security", SecextNamespace);
            XmlAttribute mustUnderstand = document.CreateAttribute("soap", "mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/");
            mustUnderstand.Value = "1";
            security.Attributes.Append(mustUnderstand);
            security.AppendChild(timestamp.GetXml(document, now));
            foreach (UsernameToken token in tokens)
                security.AppendChild(token.GetXml(document, now));
            return security;
        }

        internal static XmlElement Utility(XmlDocument document, string name, DateTime time)
        {
            XmlElement element = document.CreateElement("wsu", name, UtilityNamespace);
            element.InnerText = XmlConvert.ToString(time, "yyyy-MM-ddTHH:mm:ssZ");
            return element;
        }
    }

    /// <summary>
    /// The request's creation time and, TtlInSeconds later, its expiry.
    /// </summary>
    public class Timestamp
    {
        public long TtlInSeconds = 300;

        internal XmlElement GetXml(XmlDocument document, DateTime now)
        {
            XmlElement timestamp = document.CreateElement("wsu", "Timestamp", Security.UtilityNamespace);
            timestamp.AppendChild(Security.Utility(document, "Created", now));
            timestamp.AppendChild(Security.Utility(document, "Expires", now.AddSeconds(TtlInSeconds)));
            return timestamp;
        }
    }
}
