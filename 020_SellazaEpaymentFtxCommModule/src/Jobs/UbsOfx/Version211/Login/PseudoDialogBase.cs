/*
 * Reads values out of a pseudo-dialog GUI XML string by plain text search instead of an XML
 * parser: the first target and name attribute values, and an error taken from the GuiElem tag
 * whose name is errorcode. Each getter returns an empty string or null when the XML is null or
 * empty or the searched text is missing, so callers must check the result. GetError uses the
 * protected GetAttributeValue helper, which subclasses can also call, to read one quoted attribute
 * from a tag fragment.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login
{
    using System;
    using System.Text.RegularExpressions;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

    public class PseudoDialogBase
    {
        public string GuiXml { get; set; }

        public PseudoDialogBase(string guiXml)
        {
            GuiXml = guiXml;
        }

        /// <summary>
        /// Опознавательный знак документа
        /// </summary>
        public virtual string GetTarget()
        {
            if (string.IsNullOrEmpty(GuiXml))
            {
                return string.Empty;
            }
            // Takes the first target=" anywhere in the XML; for <Gui target="abc"> the index lands
            // on t, and adding the 8 characters of target=" moves it to a.
            int startIndex = GuiXml.IndexOf("target=\"", StringComparison.Ordinal);
            if (startIndex == -1)
            {
                return string.Empty;
            }
            startIndex += 8;
            int endIndex = GuiXml.IndexOf("\"", startIndex, StringComparison.Ordinal);
            // A missing closing quote or an empty value such as target="" yields an empty string.
            if (endIndex == -1 || startIndex >= endIndex)
            {
                return string.Empty;
            }
            int length = endIndex - startIndex;
            return GuiXml.Substring(startIndex, length);
        }

        /// <summary>
        /// Имя Pseudo-Dialog-а
        /// </summary>
        public string GetDialogName()
        {
            if (string.IsNullOrEmpty(GuiXml))
            {
                return string.Empty;
            }
            int startIndex = GuiXml.IndexOf("name=\"", StringComparison.Ordinal);
            if (startIndex == -1)
            {
                return string.Empty;
            }
            // Skips past the 6 characters of name=" so the value starts right after the opening
            // quote.
            startIndex += 6;
            int endIndex = GuiXml.IndexOf("\"", startIndex, StringComparison.Ordinal);
            if (endIndex == -1)
            {
                return string.Empty;
            }
            int length = endIndex - startIndex;
            return GuiXml.Substring(startIndex, length);
        }

        /// <summary>
        /// Получить ошибку для eBanking-Response.
        /// </summary>
        public BankResponse GetError()
        {
            if (string.IsNullOrEmpty(GuiXml))
            {
                return null;
            }
            string error = string.Empty;
            // A lazy match from <GuiElem to the first >, so each match is one opening tag, and
            // [\S\s] lets a tag span line breaks.
            const string errorPattern = @"<GuiElem[\S\s]*?\>";
            var regError = new Regex(errorPattern, RegexOptions.Multiline | RegexOptions.CultureInvariant);
            foreach (Match match in regError.Matches(GuiXml))
            {
                if (match.Success)
                {
                    string name = GetAttributeValue(match.Value, "name");
                    // Only the first GuiElem named errorcode is used; any later ones are ignored.
                    if (string.IsNullOrEmpty(name) || name != "errorcode")
                    {
                        continue;
                    }
                    error = match.Value;
                    break;
                }
            }
            if (string.IsNullOrEmpty(error))
            {
                return null;
            }
            // The label attribute becomes the message and value becomes the code; either is null
            // if its attribute is absent.
            return new BankResponse
            {
                Message = GetAttributeValue(error, "label"),
                Code = GetAttributeValue(error, "value")
            };
        }

        /// <summary>
        /// Получить атрибут.
        /// </summary>
        protected string GetAttributeValue(string source, string attribute)
        {
            int startIndex = source.IndexOf(string.Format("{0}=\"", attribute), StringComparison.Ordinal);
            if (startIndex < 0)
            {
                return null;
            }
            // Skips the attribute name plus the = and the opening quote; for label="x" that is 5 +
            // 2 = 7 characters.
            startIndex += (attribute.Length + 2);
            int endIndex = source.IndexOf("\"", startIndex, StringComparison.Ordinal);
            if (endIndex < 0)
            {
                return null;
            }
            int length = endIndex - startIndex;
            // A zero-length value returns empty, which callers can tell apart from the null given
            // for a missing attribute or closing quote.
            if (length <= 0)
            {
                return string.Empty;
            }
            return source.Substring(startIndex, length);
        }
    }
}
