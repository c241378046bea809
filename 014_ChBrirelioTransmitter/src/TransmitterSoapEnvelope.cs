using System.Xml;
using Microsoft.Web.Services3;

namespace Ch.Brirelio.Transmitter {
    internal class TransmitterSoapEnvelope {
        /// <summary>
        /// Loads a SOAP request from a file: a file holding a whole soap:Envelope is taken as it
        /// is, any other document (a DeclareSalaryDeferred request) becomes the body of a new one.
        /// </summary>
        public static SoapEnvelope XMLFileSoap(string lcXMLFile) {
            XmlDocument document = new XmlDocument();
            // As in invokeWS, no DTD or external entity of the file is fetched.
            document.XmlResolver = null;
            document.Load(lcXMLFile);

            SoapEnvelope envelope = new SoapEnvelope();
            if (document.DocumentElement.LocalName == "Envelope" && document.DocumentElement.NamespaceURI == "http://schemas.xmlsoap.org/soap/envelope/") {
                envelope.LoadXml(document.OuterXml);
            }
            else {
                envelope.CreateBody().AppendChild(envelope.ImportNode(document.DocumentElement, true));
            }
            return envelope;
        }
    }
}
