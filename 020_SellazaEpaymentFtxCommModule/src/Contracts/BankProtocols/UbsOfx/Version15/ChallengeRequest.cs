/*
 * Builds a challenge request in OFX-style tagged text inside the sign-on message block, from a
 * contract, an application code and version, and a language code.
 */
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class ChallengeRequest
    {
        public string Contract { get; set; }

        public string ApplicationCode { get; set; }

        public string ApplicationVersion { get; set; }

        public string LanguageCode { get; set; }

        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();
            strBld.AppendLine("<OFX>");
            strBld.AppendLine("<SIGNONMSGSRQV2>");
            strBld.AppendLine("<UBS.GETCHALLENGERQ>");
            // The Contract value goes into the USERID tag. Each leaf line is the tag followed by
            // its value with no closing tag, and a null property leaves the tag with no value.
            strBld.AppendFormat("<USERID>{0}", Contract);
            strBld.AppendLine();

            strBld.AppendFormat("<APPID>{0}", ApplicationCode);
            strBld.AppendLine();
            strBld.AppendFormat("<APPVER>{0}", ApplicationVersion);
            strBld.AppendLine();
            strBld.AppendFormat("<LANGUAGE>{0}", LanguageCode);
            strBld.AppendLine();
            strBld.AppendLine("</UBS.GETCHALLENGERQ>");
            strBld.AppendLine("</SIGNONMSGSRQV2>");
            strBld.AppendLine("</OFX>");
            return strBld.ToString();
        }
    }
}
