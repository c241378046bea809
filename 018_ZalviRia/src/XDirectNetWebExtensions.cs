using ZalviRia.ServiceContracts;

namespace ZalviRia
{
    /// <summary>
    /// DirectNetWeb Mobile extension component
    /// </summary>
    public class XDirectNetWebExtensions : IDirectNetWebExtensions
    {
        /// <summary>
        /// Gets the HTML encoded contents inside a CDATA contents as HTML string.
        /// </summary>
        /// <param name="xmlContent">Content of the XML.</param>
        /// <returns>An HTML webpage</returns>
        public string GetEscapedCDataSection(string xmlContent)
        {

            // Encodes <, >, & and quotes so the content shows as literal text; null input returns
            // null.
            return System.Web.HttpUtility.HtmlEncode(xmlContent);
        }
    }
}
