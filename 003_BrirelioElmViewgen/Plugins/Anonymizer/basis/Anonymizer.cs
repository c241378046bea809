using System.Text.RegularExpressions;
using System.Xml;
using Brirelio.Elm.Viewgen.Shared;

namespace Brirelio.Elm.Viewgen.Plugin.Anonymizer.basis
{
    /// <summary>
    /// Replaces the values that identify a person in an ELM salary declaration, in memory.
    /// </summary>
    public class Anonymizer
    {
        /// <summary>
        /// In each person's Particulars: the names become "Lastname n" and "Firstname n" (n counts
        /// the persons), the digits of the social insurance numbers become 0, the birth date keeps
        /// only its year (1 January) and the address keeps only ZIP code, city and country.
        /// </summary>
        public void Anonymize(ViewgenDocument document)
        {
            string ns = document.DocumentElement.NamespaceURI;
            int person = 0;
            foreach (XmlElement particulars in document.GetElementsByTagName("Particulars", ns))
            {
                person++;
                foreach (XmlElement element in particulars.GetElementsByTagName("*", ns))
                {
                    switch (element.LocalName)
                    {
                        case "Lastname":
                        case "Firstname":
                            element.InnerText = element.LocalName + " " + person;
                            break;
                        case "SV-AS-Number":
                        case "AHV-AVS-Number":
                            element.InnerText = Regex.Replace(element.InnerText, "[0-9]", "0");
                            break;
                        case "DateOfBirth":
                            element.InnerText = element.InnerText.Substring(0, 4) + "-01-01";
                            break;
                        case "ComplementaryLine":
                        case "Street":
                        case "Postbox":
                        case "Locality":
                            element.InnerText = "-";
                            break;
                    }
                }
            }
        }
    }
}
