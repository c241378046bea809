using System;
using System.IO;
using System.Xml;
using Brirelio.Elm.Viewgen.Shared;
using Version = Brirelio.Elm.Viewgen.Shared.Version;

namespace Brirelio.Elm.Viewgen.Plugin.DocInfoReport
{
    /// <summary>
    /// Viewgen plugin "DocInfoReport" (-p statisticsreport is mapped to it): prints the facts of an
    /// ELM salary declaration: its version, the company, the persons with their number of salaries,
    /// the number of salaries, and the totals the document carries. Viewgen matches a plugin by
    /// exact version, so each ELM version has its own class below.
    /// </summary>
    public abstract class DocInfoReport : IPlugin
    {
        private TextWriter writer = Console.Out;

        public abstract Version GetSupportedVersion();

        public string GetName()
        {
            return "DocInfoReport";
        }

        public string GetUsageString()
        {
            return "DocInfoReport (alias statisticsreport), " + GetSupportedVersion() + ": prints the ELM version, the company, "
                + "the persons and their salaries, and the document's salary totals. It takes no options.";
        }

        public void SetTextWriter(TextWriter textWriter)
        {
            writer = textWriter;
        }

        public void Invoke(ViewgenDocument document, string[] args)
        {
            string ns = document.DocumentElement.NamespaceURI;
            writer.WriteLine();
            writer.WriteLine("ELM version: " + document.GetVersion + " (" + ns + ")");
            XmlNodeList names = document.GetElementsByTagName("HR-RC-Name", ns);
            writer.WriteLine("Company: " + (names.Count > 0 ? names[0].InnerText : ""));

            XmlNodeList persons = document.GetElementsByTagName("Person", ns);
            writer.WriteLine("Persons: " + persons.Count);
            int salaries = 0;
            foreach (XmlElement person in persons)
            {
                int count = CountSalaries(person);
                salaries += count;
                writer.WriteLine("  " + Text(person, "Lastname", ns) + " " + Text(person, "Firstname", ns) + ": " + count + " salaries");
            }
            writer.WriteLine("Salaries: " + salaries);

            writer.WriteLine("Totals:");
            foreach (XmlElement totals in document.GetElementsByTagName("SalaryTotals", ns))
            {
                WriteValues(totals, "  ");
            }
        }

        /// <summary>
        /// Salaries are the entries of a person's salary lists (elements named ...Salaries).
        /// </summary>
        private static int CountSalaries(XmlElement person)
        {
            int count = 0;
            foreach (XmlElement element in person.GetElementsByTagName("*"))
            {
                if (element.ParentNode.LocalName.EndsWith("Salaries"))
                {
                    count++;
                }
            }
            return count;
        }

        private static string Text(XmlElement parent, string name, string ns)
        {
            XmlNodeList list = parent.GetElementsByTagName(name, ns);
            return list.Count > 0 ? list[0].InnerText : "";
        }

        /// <summary>
        /// Writes each value of the element's tree as "name: value", nested elements indented.
        /// </summary>
        private void WriteValues(XmlElement element, string indent)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                var childElement = child as XmlElement;
                if (childElement == null)
                {
                    continue;
                }
                if (childElement.HasChildNodes && childElement.FirstChild is XmlElement)
                {
                    writer.WriteLine(indent + childElement.LocalName + ":");
                    WriteValues(childElement, indent + "  ");
                }
                else
                {
                    writer.WriteLine(indent + childElement.LocalName + ": " + childElement.InnerText);
                }
            }
        }
    }

    /// <summary>DocInfoReport for ELM 2.0 documents</summary>
    public class DocInfoReport20 : DocInfoReport
    {
        public override Version GetSupportedVersion() { return Version.ELM_2_0; }
    }

    /// <summary>DocInfoReport for ELM 3.0 documents</summary>
    public class DocInfoReport30 : DocInfoReport
    {
        public override Version GetSupportedVersion() { return Version.ELM_3_0; }
    }

    /// <summary>DocInfoReport for ELM 4.0 documents</summary>
    public class DocInfoReport40 : DocInfoReport
    {
        public override Version GetSupportedVersion() { return Version.ELM_4_0; }
    }
}
