/*
 * Request header with vendor application name, version and language, used as the Header element of
 * the DirectNet requests shown.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    public class Header
    {
        public Header(string vendorApp, string vendorAppVersion, string languageCode)
        {
            VendorApp = vendorApp;
            VendorAppVersion = vendorAppVersion;
            Language = languageCode;
        }

        /// <summary>
        /// XmlSerializer requires this constructor. The request classes also call it, so their
        /// headers start with all three values null.
        /// </summary>
        public Header()
        {
           
        }

        [XmlElement (ElementName = "VendorApp")]
        public string VendorApp { get; set; }
        [XmlElement(ElementName = "VendorAppVersion")]
        public string VendorAppVersion { get; set; }
        [XmlElement(ElementName = "Language")]
        public string Language { get; set; }

        /// <summary>
        /// string.Format prints null arguments as empty text. For example, Header("App", "1.0",
        /// "en") renders as VendorApp = "App" VendorAppVersion = "1.0" Language = "en", and a
        /// default Header shows three empty quoted values.
        /// </summary>
        public override string ToString()
        {
            return string.Format("VendorApp = \"{0}\" VendorAppVersion = \"{1}\" Language = \"{2}\"", VendorApp, VendorAppVersion, Language);
        }
    }
}
