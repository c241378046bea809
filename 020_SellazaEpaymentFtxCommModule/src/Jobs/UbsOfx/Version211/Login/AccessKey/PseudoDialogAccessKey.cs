/*
 * Builds a form-style query string from the GuiElem tags in the dialog markup held by the base
 * class. Each tag with a non-empty name attribute adds one "name=value" pair, and the pairs are
 * joined with "&". The two-argument overload puts the contract number into isiwebuserid and the
 * card PIN into verifyPIN. The parameterless overload copies each tag's own value attribute. Both
 * return an empty string when there is no markup, and values are appended exactly as read.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey
{
    public class PseudoDialogAccessKey : PseudoDialogBase
    {
        public PseudoDialogAccessKey(string guiXml)
            : base(guiXml)
        {
        }

        /// <summary>
        /// Every named field other than isiwebuserid and verifyPIN keeps its own value attribute.
        /// </summary>
        public string GetRequest(string contractNumber, string cardPin)
        {
            if (string.IsNullOrEmpty(GuiXml))
            {
                return string.Empty;
            }

            // This runs after the markup check, so missing markup returns an empty string even
            // with no contract number.
            if (string.IsNullOrEmpty(contractNumber))
            {
                throw(new Exception("Contract number is NULL!"));
            }

            // Lazy match from "<GuiElem" to the first ">"; [\S\s] lets a tag span lines, and
            // IgnoreCase also accepts "<guielem".
            const string regularExpression1 = @"<GuiElem[\S\s]*?\>";
            Regex regEx1 = new Regex(regularExpression1, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            StringBuilder buffer = new StringBuilder();
            MatchCollection nodes = regEx1.Matches(GuiXml);
            foreach (Match match in nodes)
            {
                if (match.Success)
                {
                    string guiElemAttributeValue = GetAttributeValue(match.Value, "name");
                    if (!string.IsNullOrEmpty(guiElemAttributeValue))
                    {
                        // The separator goes only before the second and later pairs. For example,
                        // tags name="a" value="1", name="isiwebuserid" and name="b" with no value
                        // give "a=1&isiwebuserid=<contract>&b=".
                        if (buffer.Length > 0)
                        {
                            buffer.Append("&");
                        }
                        buffer.Append(guiElemAttributeValue).Append("=");

                        // Name comparisons are exact and case-sensitive, unlike the tag match. A
                        // null PIN appends nothing and leaves "verifyPIN=".
                        if (guiElemAttributeValue == "isiwebuserid")
                        {
                            buffer.Append(contractNumber);
                        }
                        else if (guiElemAttributeValue == "verifyPIN")
                        {
                            buffer.Append(cardPin);
                        }
                        else
                        {
                            // A tag without a value still leaves its "name=" with nothing after
                            // it.
                            guiElemAttributeValue = GetAttributeValue(match.Value, "value");
                            if (!string.IsNullOrEmpty(guiElemAttributeValue))
                            {
                                buffer.Append(guiElemAttributeValue);
                            }                           
                        }
                    }
                }
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Same walk without substitution: every named tag contributes its own value attribute, so
        /// no credentials are added.
        /// </summary>
        public string GetRequest()
        {
            if (string.IsNullOrEmpty(GuiXml))
            {
                return string.Empty;
            }

            const string regularExpression1 = @"<GuiElem[\S\s]*?\>";
            Regex regEx1 = new Regex(regularExpression1, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            StringBuilder buffer = new StringBuilder();
            MatchCollection nodes = regEx1.Matches(GuiXml);
            foreach (Match match in nodes)
            {
                if (match.Success)
                {
                    string guiElemAttributeValue = GetAttributeValue(match.Value, "name");
                    if (!string.IsNullOrEmpty(guiElemAttributeValue))
                    {
                        if (buffer.Length > 0)
                        {
                            buffer.Append("&");
                        }
                        buffer.Append(guiElemAttributeValue).Append("=");

                        guiElemAttributeValue = GetAttributeValue(match.Value, "value");
                        if (!string.IsNullOrEmpty(guiElemAttributeValue))
                        {
                            buffer.Append(guiElemAttributeValue);
                        }                           
                    }
                }
            }

            return buffer.ToString();
        }
    }
}
