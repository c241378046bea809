/*
 * Builds the request bodies for an authentication exchange (contract, password, challenge
 * response) and for a payment file upload. Each public method picks a format from the mode string:
 * the JSON mode serializes a contract object with Newtonsoft.Json, and any other mode builds an
 * XML string by hand. In the XML path, every value passes through EscapeXml before it is appended.
 * The class holds no state, so the methods can be called independently.
 */
using System;
using System.Linq;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Newtonsoft.Json;
using System.Text;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet
{
    public class EvvizaNetMessageFactory
    {

        public static string GetCreateSessionMessage(string contractNumber, string createMessageMode)
        {
            // The match is an ordinal, case-sensitive string comparison, so any other mode,
            // including null, falls through to the XML branch.
            if(createMessageMode == EvvizaNetConstants.MESSAGE_MODE_JSON)
            {
                var xmlReq = new Contracts.BankProtocols.EvvizaNet.authenticationReq();
                xmlReq.contract = contractNumber;
                return JsonConvert.SerializeObject(xmlReq);
            }
            // The ° characters stand in for the attribute quotes so the verbatim literal needs no
            // doubled quotes. The Replace call at the end turns each one into a double quote.
            StringBuilder xml = new StringBuilder(@"<authentication xsi:schemaLocation=°http://base-url/AuthenticationUserNameReq AuthenticationUserNameRequest.xsd° xmlns=°http://base-url/AuthenticationUserNameReq°  xmlns:xsi=°http://www.w3.org/2001/XMLSchema-instance°><contract>");
            // A null contract number escapes to null, which StringBuilder.Append adds as nothing,
            // leaving an empty contract element.
            xml.Append(EscapeXml(contractNumber));
            xml.Append("</contract></authentication>");
            return xml.Replace('°', '"').ToString();
        }

        public static string GetSendPasswordMessage(string pass, string createMessageMode)
        {
            if (createMessageMode == EvvizaNetConstants.MESSAGE_MODE_JSON)
            {
                var xmlReq = new Contracts.BankProtocols.EvvizaNet.authenticationPwd();
                xmlReq.password = pass;
                return JsonConvert.SerializeObject(xmlReq);
            }
            StringBuilder xml = new StringBuilder(@"<authentication xsi:schemaLocation=°http://baseurl/AuthenticationPwdReq AuthenticationPwdRequest.xsd° xmlns=°http://base-url/AuthenticationPwdReq° xmlns:xsi=°http://www.w3.org/2001/XMLSchema-instance°><password>");
            xml.Append(EscapeXml(pass));
            xml.Append("</password></authentication>");
            return xml.Replace('°', '"').ToString();
        }

        public static string GetSendChallengeResponse(string challenge, string createMessageMode)
        {
            if (createMessageMode == EvvizaNetConstants.MESSAGE_MODE_JSON)
            {
                var xmlReq = new Contracts.BankProtocols.EvvizaNet.authenticationChallengeResponse();
                xmlReq.challenge_response = challenge;
                // The C# property cannot contain a hyphen, so the serialized key is renamed to
                // challenge-response. The rename applies to every occurrence of that text in the
                // JSON output.
                return JsonConvert.SerializeObject(xmlReq).Replace("challenge_response", "challenge-response");
            }
            StringBuilder xml = new StringBuilder(@"<authentication xsi:schemaLocation=°http://base-url/AuthenticationChallengeReq AuthenticationChallengeRequest.xsd° xmlns=°http://base-url/AuthenticationChallengeReq° xmlns:xsi=°http://www.w3.org/2001/XMLSchema-instance°><challenge-response>");
            xml.Append(EscapeXml(challenge));
            xml.Append("</challenge-response></authentication>");
            return xml.Replace('°', '"').ToString();
        }

        /// <summary>
        /// In the XML branch every field of obj is read, so a null obj throws
        /// NullReferenceException. Elements are written in a fixed order, and a null field yields
        /// an empty element.
        /// </summary>
        public static string GetFileUploadMessage(paymentFile obj, string createMessageMode)
        {
            if (createMessageMode == EvvizaNetConstants.MESSAGE_MODE_JSON)
            {
                return string.Empty;
            }
            StringBuilder xml = new StringBuilder(@"<paymentFile xmlns=°http://base-url/paymentFile°>");
            xml.Append(@"<fileType>").Append(EscapeXml(obj.fileType)).Append(@"</fileType>");
            xml.Append(@"<fileName>").Append(EscapeXml(obj.fileName)).Append(@"</fileName>");
            xml.Append(@"<customerReference>").Append(EscapeXml(obj.customerReference)).Append(@"</customerReference>");
            xml.Append(@"<chargeNotification>").Append(EscapeXml(obj.chargeNotification)).Append(@"</chargeNotification>");
            xml.Append(@"<fileContentBase64>").Append(EscapeXml(obj.fileContentBase64)).Append(@"</fileContentBase64>");
            xml.Append(@"</paymentFile>");
            return xml.Replace('°', '"').ToString();
        }

        /// <summary>
        /// Takes any object and escapes its ToString() text, returning null for null input. For
        /// example, "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c".
        /// </summary>
        private static string EscapeXml(object value)
        {
            if (value == null)
            {
                return null;
            }
            // The ampersand must be replaced first; doing it later would re-escape the entities
            // produced by the other replacements, e.g. "<" would end as "&amp;lt;".
            return value.ToString()
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }
    }
}
