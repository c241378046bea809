using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace Brirelio.Elm.Transmitter
{
    public class ElmValidator
    {
        /// <summary>
        /// Holds the set of schemas (loaded from embedded resources).
        /// </summary>
        private static readonly XmlSchemaSet xmlSchemaSet;

        /// <summary>
        /// Mit static initializer wird die XSD einmalig beim Laden der Library aus der Assembly
        /// extrahiert und für das Schema-Validation bereitgestellt.
        /// </summary>
        static ElmValidator()
        {
            // Runs once per AppDomain before first use. If a resource is missing, its stream is
            // null, construction fails, and every later call throws TypeInitializationException.
            xmlSchemaSet = new XmlSchemaSet();

            Assembly asm = Assembly.GetExecutingAssembly();
            // The resource names assume the assembly's simple name as their prefix, so renaming
            // the assembly changes every name looked up here.
            String pfxNs = asm.GetName().Name;
            xmlSchemaSet.Add(XmlSchema.Read(
                new XmlTextReader(asm.GetManifestResourceStream(string.Format("{0}.Proxy.Sd20090803.SalaryDeclarationServiceTypes.xsd", pfxNs))), null));
            xmlSchemaSet.Add(XmlSchema.Read(
                new XmlTextReader(asm.GetManifestResourceStream(string.Format("{0}.Proxy.Sd20090803.SalaryDeclarationContainer.xsd", pfxNs))), null));
            xmlSchemaSet.Add(XmlSchema.Read(
                new XmlTextReader(asm.GetManifestResourceStream(string.Format("{0}.Proxy.Sd20090803.SalaryDeclaration.xsd", pfxNs))), null));
        }

        /// <summary>
        /// Validiert eine Lohnmeldung
        /// </summary>
        /// <param name="document">Die Lohnmeldung</param>
        /// <param name="handler">Handler der aufgerufen wird wenn die Validierung fehlschlaegt
        /// oder null falls eine Ausnahme geworfen werden soll.</param>
        public static void Validate(XmlDocument document, ValidationEventHandler handler)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add(xmlSchemaSet);
            settings.ValidationType = ValidationType.Schema;
            // Without a handler, the first schema error throws XmlSchemaValidationException and
            // warnings are ignored.
            if (handler != null)
            {
                settings.ValidationEventHandler += handler;
            }
            // Validation only happens as the reader advances, so the empty loop reads the whole
            // document.
            using (XmlReader reader = XmlReader.Create(new XmlNodeReader(document), settings))
            {
                while (reader.Read())
                {
                }
            }
        }

        /// <summary>
        /// Validiert eine Lohnmeldung, wirft evtl. Ausnahme
        /// </summary>
        /// <param name="document">Die Lohnmeldung</param>
        public static void Validate(XmlDocument document)
        {
            Validate(document, null);
        }
    }
}
