using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace Sellaza.Epayment.Ftx.CommModule.Common.Util
{
    /// <summary>
    /// Stateless helpers; each call builds its own serializer and parses its own document, so no
    /// state is shared between calls.
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// Description: Serialize an object into a xml String using the ISO-8859-1 encoding
        /// </summary>
        /// <typeparam name="T">the object type need to be converted</typeparam>
        /// <param name="request">the object that need to be converted into string xml</param>
        /// <returns>a string with xml format</returns>
        public static string Serialize<T>(T request)
        {
            var xmlSerial = new XmlSerializer(typeof (T));
            var ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops XmlSerializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            ns.Add("", "");
            //the standard encoding -> ISO8859-1
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            var settings = new XmlWriterSettings()
            {
                //the the XML declaration will be included, for example <?xml version="1.0" encoding="ISO-8859-1"?>
                OmitXmlDeclaration = false,
                Encoding = encoding
            };

            // The encoding passed here must be the one in settings, or the decoded string will not
            // match the bytes that were written.
            return Serialize(xmlSerial, encoding, ns, settings, request);
        }

        /// <summary>
        /// Description: Serialize an object into a xml String
        /// </summary>
        /// <typeparam name="T">the object type need to be converted</typeparam>
        /// <param name="request">the object that need to be converted into string xml</param>
        /// <param name="encoding">the format encoding type. For example: Encoding.GetEncoding("ISO-8859-1")</param>
        /// <param name="isFormatted">true - create a new line and indent 2 character for each tag; false - create single line xml string</param>
        /// <param name="isDeclarationOmitted">In case to omit the declaration e.g. <?xml version="1.0" encoding="ISO-8859-1"?></param>
        /// <returns>a string with xml format</returns>
        public static string Serialize<T>(T request, Encoding encoding, bool isFormatted, bool isDeclarationOmitted)
        {
            XmlWriterSettings settings;
            // Indent only adds line breaks and indentation; every other setting is the same in
            // both branches.
            if (isFormatted)
            {
                settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = isDeclarationOmitted,
                    Encoding = encoding,
                    Indent = true
                };
            }
            else
            {
                settings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = isDeclarationOmitted,
                    Encoding = encoding
                };
            }

            var xmlSerial = new XmlSerializer(typeof(T));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            return Serialize(xmlSerial, encoding, ns, settings, request);
        }

        public static string Serialize<T>(T request, Encoding encoding)
        {
            var xmlSerial = new XmlSerializer(typeof(T));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            var settings = new XmlWriterSettings()
            {
                //the the XML declaration will be included, for example <?xml version="1.0" encoding="UTF-8"?>
                OmitXmlDeclaration = false,
                Encoding = encoding
            };
            return Serialize(xmlSerial, encoding, ns, settings, request);
        }

        /// <summary>
        /// Description: deserialize a xml string into a object
        /// </summary>
        /// <typeparam name="T">the object type that string xml will be converted to</typeparam>
        /// <param name="xml">the xml string that need to be converted to object</param>
        /// <param name="nameSpacePrefix">the namespace prefix to be used in the xml</param>
        /// <param name="nameSpace">the namespace that used in the xml</param>
        /// <returns>a converted object</returns>
        public static T Deserialize<T>(string xml, string nameSpacePrefix, string nameSpace)
        {
            var serializer = new XmlSerializer(typeof(T));

            var ns = new XmlSerializerNamespaces();
            // This namespace set is never passed to Deserialize, so nameSpacePrefix and nameSpace
            // have no effect on the result; the XML must match the mappings on T itself.
            ns.Add(nameSpacePrefix, nameSpace);

            var stringReader = new StringReader(xml);

            // The cast throws if the root element does not match T, and malformed XML makes
            // Deserialize throw.
            var ret = (T) serializer.Deserialize(stringReader);

            return ret;
        }

        /// <summary>
        /// serialize the object
        /// </summary>
        /// <param name="serializer">the serializer</param>
        /// <param name="encoding">the encoding that you want to serialize into</param>
        /// <param name="ns">the namespace</param>
        /// <param name="settings">the settings</param>
        /// <param name="objectToSerialize">the object that you want to serialize</param>
        /// <returns></returns>
        public static string Serialize(XmlSerializer serializer, Encoding encoding, XmlSerializerNamespaces ns, XmlWriterSettings settings, object objectToSerialize)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(memoryStream, settings))
                {
                    serializer.Serialize(writer, objectToSerialize, ns);
                    // The writer is still open here, so output it has buffered may not have
                    // reached memoryStream yet; reading the array after the writer is disposed
                    // would include everything.
                    var xmlString = memoryStream.ToArray();

                    // Bytes are decoded with the same encoding the writer used, so the
                    // declaration's encoding matches the text; a byte order mark written by the
                    // encoding, if any, is decoded as a leading character.
                    return encoding.GetString(xmlString, 0, xmlString.Length);
                }
            }
        }

        //Ref: http://stackoverflow.com/questions/5448213/get-xml-node-value-with-linq
        // ReSharper disable PossibleNullReferenceException
        public static string GetFirstOrDefaultNodeValue(string xml, string tagName, string xNamespace)
        {
            var xDoc = XDocument.Parse(xml);
            XNamespace xn = xNamespace;
            // With an empty or null namespace the lookup uses the bare name, which only matches
            // elements in no namespace; Descendants searches every depth and the first in document
            // order wins.
            var xElm = string.IsNullOrEmpty(xNamespace) ? xDoc.Descendants(tagName).FirstOrDefault() : xDoc.Descendants(xn + tagName).FirstOrDefault();
            
            if (null != xElm)
                return xElm.Value;

            // A missing element and an element with empty text both return an empty string, so
            // callers cannot tell them apart.
            return string.Empty;
        }

        //Ref: http://stackoverflow.com/questions/5448213/get-xml-node-value-with-linq
        // ReSharper disable PossibleNullReferenceException
        public static IEnumerable<XElement> GetNodeList(string xml, string tagName, string xNamespace)
        {
            var xDoc = XDocument.Parse(xml);
            XNamespace xn = xNamespace;

            // Descendants is lazy, so the returned sequence is evaluated on each enumeration
            // against the parsed document.
            return string.IsNullOrEmpty(xNamespace) ? xDoc.Descendants(tagName) : xDoc.Descendants(xn + tagName);
        }

        //Ref: http://stackoverflow.com/questions/5448213/get-xml-node-value-with-linq
        // ReSharper disable PossibleNullReferenceException
        public static string GetFirstOrDefaultValue(XElement xElm, string tagName, string xNamespace)
        {
            XNamespace xn = xNamespace;
            // Same rule as GetFirstOrDefaultNodeValue, but the search starts below xElm rather
            // than from the document root; a null xElm throws.
            var xElement = string.IsNullOrEmpty(xNamespace) ? xElm.Descendants(tagName).FirstOrDefault() : xElm.Descendants(xn + tagName).FirstOrDefault();

            if (null != xElement)
                return xElement.Value;

            return string.Empty;
        }

        //Ref: http://stackoverflow.com/questions/5448213/get-xml-node-value-with-linq
        // ReSharper disable PossibleNullReferenceException
        public static string GetAttributeValue(string xml, string nodeName, string attributeName, string defaultValue = null)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return defaultValue;
            }

            var xDoc = XDocument.Parse(xml);
            // Only direct children of the root are searched, by a name with no namespace, unlike
            // the other lookups here, which search every depth.
            var node = xDoc.Root.Elements(nodeName).FirstOrDefault();

            if (null == node)
                return defaultValue;

            var attribute = node.Attribute(attributeName);
            // A missing attribute and an empty attribute both give defaultValue, so an empty value
            // is never returned unless defaultValue is empty.
            if (null == attribute || string.IsNullOrEmpty(attribute.Value))
                return defaultValue;
            return attribute.Value;
        }
    }
}
