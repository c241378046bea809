/*
 * Turns the dialog markup held in the base class's GuiXml into a Challenge object or into request
 * strings. Each public method scans GuiXml for every opening <GuiElem ...> tag with the same regex
 * and reads the tag's name attribute through GetAttributeValue. GetChallenge keeps the values of
 * the challenge fields. The two GetRequest overloads rebuild all named elements as name=value
 * pairs joined by '&', putting caller-supplied values into specific fields and copying each other
 * element's own value attribute.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login.OfflineReader;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.OfflineReader
{
    public class PseudoDialogWithOfflineReader : PseudoDialogBase
    {
        public PseudoDialogWithOfflineReader(String content) : base(content)
        {
        }

        /// <summary>
        /// Only elements named challenge1, challenge2 or challenge3 are used, and all other names
        /// are ignored. If a name appears more than once, the later element's value overwrites the
        /// earlier one. A challenge with no matching element keeps whatever default Challenge gives
        /// it.
        /// </summary>
        public Challenge GetChallenge()
        {
            Regex regex = null;
            Match regexMatch = null;
            String tmpStr = null;

            if (String.IsNullOrEmpty(GuiXml))
            {
                throw new Exception("Dialog is NULL!");
            }

            Challenge challengeObj = new Challenge();

            // The lazy [\S\s]*? ends each match at the first '>' after "<GuiElem", so a match
            // covers exactly one opening tag. The match may also span line breaks.
            regex = new Regex(@"<GuiElem[\S\s]*?\>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
            regexMatch = regex.Match(GuiXml);
            while (regexMatch.Success)
            {
                tmpStr = GetAttributeValue(regexMatch.Value, "name");
                switch (tmpStr)
                {
                    case "challenge1":
                        {
                            challengeObj.Challenge1 = GetAttributeValue(regexMatch.Value, "value");
                            break;
                        }
                    case "challenge2":
                        {
                            challengeObj.Challenge2 = GetAttributeValue(regexMatch.Value, "value");
                            break;
                        }
                    case "challenge3":
                        {
                            challengeObj.Challenge3 = GetAttributeValue(regexMatch.Value, "value");
                            break;
                        }
                }
                regexMatch = regexMatch.NextMatch();
            }

            return challengeObj;
        }

        /// <summary>
        /// Emits every named element in document order. For example, elements isiwebuserid and lang
        /// (value "de") with contractNumber "123" give "isiwebuserid=123&amp;lang=de". Elements
        /// with no name are skipped. Values are appended as they are, with no URL encoding.
        /// </summary>
        public String GetRequest(String contractNumber)
        {
            Regex regex = null;
            Match regexMatch = null;
            String tmpStr = null;
            StringBuilder requestStringBuilder = new StringBuilder();

            if (String.IsNullOrEmpty(GuiXml))
            {
                throw new Exception("Dialog is NULL!");
            }

            if (String.IsNullOrEmpty(contractNumber))
            {
                throw new Exception("Contract number is NULL!");
            }

            regex = new Regex(@"<GuiElem[\S\s]*?\>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
            regexMatch = regex.Match(GuiXml);
            while (regexMatch.Success)
            {
                tmpStr = GetAttributeValue(regexMatch.Value, "name");
                if (!String.IsNullOrEmpty(tmpStr))
                {
                    // The separator is written only before the second and later pairs, so the
                    // result never starts with '&'.
                    if (requestStringBuilder.Length > 0)
                    {
                        requestStringBuilder.Append(@"&");
                    }

                    requestStringBuilder.Append(tmpStr).Append(@"=");
                    // This field always receives contractNumber, whatever value attribute the
                    // markup gives it.
                    if (tmpStr == "isiwebuserid")
                    {
                        requestStringBuilder.Append(contractNumber);
                    }
                    else
                    {
                        tmpStr = GetAttributeValue(regexMatch.Value, "value");
                        // An element with an empty or missing value still contributes "name=", so
                        // the field stays in the request with an empty value.
                        if (!String.IsNullOrEmpty(tmpStr))
                        {
                            requestStringBuilder.Append(tmpStr);
                        }
                    }
                }

                regexMatch = regexMatch.NextMatch();
            }

            return requestStringBuilder.ToString();
        }

        /// <summary>
        /// Follows the same scan as the contract-number overload, but the four response arguments
        /// are not checked. A null argument makes StringBuilder.Append add nothing, which leaves
        /// "responseN=" empty.
        /// </summary>
        public String GetRequest(String challengeResponse1, String challengeResponse2, String challengeResponse3, String challengeResponse4)
        {
            Regex regex = null;
            Match regexMatch = null;
            String tmpStr = null;
            StringBuilder requestStringBuilder = new StringBuilder();

            if (String.IsNullOrEmpty(GuiXml))
            {
                throw new Exception("Dialog is NULL!");
            }

            regex = new Regex(@"<GuiElem[\S\s]*?\>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
            regexMatch = regex.Match(GuiXml);
            while (regexMatch.Success)
            {
                tmpStr = GetAttributeValue(regexMatch.Value, "name");
                if (!String.IsNullOrEmpty(tmpStr))
                {
                    if (requestStringBuilder.Length > 0)
                    {
                        requestStringBuilder.Append(@"&");
                    }

                    requestStringBuilder.Append(tmpStr).Append(@"=");
                    // Each matching name takes the argument with the same number. If a response
                    // element appears twice, it receives the same argument each time.
                    switch (tmpStr)
                    {
                        case "response1":
                            {
                                requestStringBuilder.Append(challengeResponse1);
                                break;
                            }
                        case "response2":
                            {
                                requestStringBuilder.Append(challengeResponse2);
                                break;
                            }
                        case "response3":
                            {
                                requestStringBuilder.Append(challengeResponse3);
                                break;
                            }
                        case "response4":
                            {
                                requestStringBuilder.Append(challengeResponse4);
                                break;
                            }
                        default:
                            {
                                // Any other named element is echoed back with its own value
                                // attribute, so fields from the markup that the caller does not
                                // supply still reach the request.
                                tmpStr = GetAttributeValue(regexMatch.Value, "value");
                                if (!String.IsNullOrEmpty(tmpStr))
                                {
                                    requestStringBuilder.Append(tmpStr);
                                }

                                break;
                            }
                    }
                }

                regexMatch = regexMatch.NextMatch();
            }

            return requestStringBuilder.ToString();
        }
    }
}
