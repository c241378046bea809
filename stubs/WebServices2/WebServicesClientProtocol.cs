// Stand-in for the WSE 2.0 client base class (Microsoft.Web.Services2), which no package registry
// serves: a SoapHttpClientProtocol that puts a WS-Security header (the username tokens and a
// timestamp of RequestSoapContext) and WS-Addressing headers (Action, MessageID, ReplyTo, To) into
// every request, and posts to Destination.Via where that is set.
using System;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services2.Addressing;

namespace Microsoft.Web.Services2
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private const string AddressingNamespace = "http://schemas.xmlsoap.org/ws/2004/03/addressing";
        private const string AnonymousRole = AddressingNamespace + "/role/anonymous";

        private SoapContext requestSoapContext = new SoapContext();

        /// <summary>
        /// The context whose security header goes with each request of this client.
        /// </summary>
        public SoapContext RequestSoapContext
        {
            get { return requestSoapContext; }
        }

        /// <summary>
        /// The logical endpoint written as wsa:To; where it is not set, Url is.
        /// </summary>
        public EndpointReference Destination { get; set; }

        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            if (Destination != null && Destination.Via != null)
                uri = Destination.Via;
            return base.GetWebRequest(uri);
        }

        // Called once per request before the envelope is written, so the headers added here are
        // written into this request's soap:Header.
        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            XmlDocument document = new XmlDocument();
            AddHeader(message, Addressing("Action", message.Action, document));
            AddHeader(message, Addressing("MessageID", "uuid:" + Guid.NewGuid(), document));
            XmlElement replyTo = document.CreateElement("wsa", "ReplyTo", AddressingNamespace);
            replyTo.AppendChild(Addressing("Address", AnonymousRole, document));
            AddHeader(message, replyTo);
            string to = Destination != null ? Destination.Address.AbsoluteUri : Url;
            AddHeader(message, Addressing("To", to, document));
            AddHeader(message, RequestSoapContext.Security.GetXml(document, DateTime.UtcNow));
            return base.GetWriterForMessage(message, bufferSize);
        }

        private static XmlElement Addressing(string name, string value, XmlDocument document)
        {
            XmlElement element = document.CreateElement("wsa", name, AddressingNamespace);
            element.InnerText = value;
            return element;
        }

        private static void AddHeader(SoapClientMessage message, XmlElement element)
        {
            SoapUnknownHeader header = new SoapUnknownHeader();
            header.Element = element;
            message.Headers.Add(header);
        }
    }

    /// <summary>
    /// What goes with one message besides its body.
    /// </summary>
    public class SoapContext
    {
        private Security.Security security = new Security.Security();

        public Security.Security Security
        {
            get { return security; }
        }
    }
}
