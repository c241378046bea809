// Stand-in for the WSE 3.0 message classes (Microsoft.Web.Services3), which no package registry
// serves: the SOAP 1.1 envelope as an XmlDocument, the filter that a policy puts into a pipeline,
// and the exception that tells a response failed in the input pipeline.
using System;
using System.Xml;

namespace Microsoft.Web.Services3
{
    public class SoapEnvelope : XmlDocument
    {
        internal const string Namespace = "http://schemas.xmlsoap.org/soap/envelope/";

        public SoapEnvelope()
        {
            // Signatures are computed over the exact text, so no whitespace is dropped on load.
            PreserveWhitespace = true;
        }

        /// <summary>
        /// True once a pipeline has run its filters over the envelope.
        /// </summary>
        public bool Processed { get; internal set; }

        public XmlElement Header
        {
            get { return Child("Header"); }
        }

        public XmlElement Body
        {
            get { return Child("Body"); }
        }

        /// <summary>
        /// Makes the envelope an empty soap:Envelope with a soap:Body, unless it has a body, and
        /// returns the body.
        /// </summary>
        public XmlElement CreateBody()
        {
            if (DocumentElement == null)
                AppendChild(CreateElement("soap", "Envelope", Namespace));
            if (Body == null)
                DocumentElement.AppendChild(CreateElement("soap", "Body", Namespace));
            return Body;
        }

        internal XmlElement CreateHeader()
        {
            if (Header == null)
                DocumentElement.InsertBefore(CreateElement(DocumentElement.Prefix, "Header", Namespace), Body);
            return Header;
        }

        private XmlElement Child(string name)
        {
            return DocumentElement == null ? null : DocumentElement[name, Namespace];
        }
    }

    public enum SoapFilterResult
    {
        Continue,
        Terminate
    }

    /// <summary>
    /// One step of a pipeline: it reads or changes the envelope of one message.
    /// </summary>
    public abstract class SoapFilter
    {
        public abstract SoapFilterResult ProcessMessage(SoapEnvelope envelope);
    }

    /// <summary>
    /// Thrown by a client when a filter of its input pipeline failed on the response; the
    /// filter's exception is the inner exception.
    /// </summary>
    public class ResponseProcessingException : Exception
    {
        public ResponseProcessingException(string message, Exception innerException, SoapEnvelope envelope)
            : base(message, innerException)
        {
            Envelope = envelope;
        }

        public SoapEnvelope Envelope { get; private set; }
    }
}

// 014 imports this namespace of Microsoft.Web.Services3 and calls nothing in it; it holds one
// empty type so that the import resolves.
namespace Microsoft.Web.Services3.Messaging
{
    internal static class NamespaceMarker
    {
    }
}
