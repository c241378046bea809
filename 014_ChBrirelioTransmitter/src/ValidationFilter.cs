using System.Text;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Web.Services3;

namespace Ch.Brirelio.Transmitter {
    /// <summary>
    /// Validates each element of the SOAP body whose namespace the schema set knows; a message
    /// that breaks its schema stops with an XmlSchemaValidationException naming every error.
    /// Other elements (a soap:Fault, an encrypted body) and an empty set pass unchecked.
    /// </summary>
    internal class ValidationFilter : SoapFilter {
        private readonly XmlSchemaSet schemas;

        public ValidationFilter(XmlSchemaSet schemas) {
            this.schemas = schemas;
        }

        public override SoapFilterResult ProcessMessage(SoapEnvelope envelope) {
            StringBuilder errors = new StringBuilder();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = this.schemas;
            settings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e) {
                if (e.Severity == XmlSeverityType.Error) errors.AppendLine(e.Message);
            };
            foreach (XmlNode node in envelope.Body.ChildNodes) {
                if (node.NodeType != XmlNodeType.Element || this.schemas.Schemas(node.NamespaceURI).Count == 0) continue;
                using (XmlReader reader = XmlReader.Create(new XmlNodeReader(node), settings)) {
                    while (reader.Read()) { }
                }
            }
            if (errors.Length > 0) throw new XmlSchemaValidationException("The message doesn't match its schema: " + errors.ToString().Trim());
            return SoapFilterResult.Continue;
        }
    }
}
