using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Common.Util
{
    public static class TextUtil
    {
        /// <summary>
        /// Percent-encodes every byte of the text in the named encoding, letters and digits
        /// included, for a query string or form body: "ä+1" in ISO-8859-1 gives "%E4%2B%31".
        /// Null or empty text is returned as it is.
        /// </summary>
        public static string FullEncode(string encodingName, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder();
            foreach (var b in Encoding.GetEncoding(encodingName).GetBytes(text))
            {
                result.AppendFormat("%{0:X2}", b);
            }
            return result.ToString();
        }
    }
}
