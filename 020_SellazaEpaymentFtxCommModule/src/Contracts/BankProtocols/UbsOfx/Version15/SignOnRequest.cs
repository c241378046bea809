/*
 * Writes the SONRQ sign-on aggregate that each request builder here embeds in its SIGNONMSGSRQV2
 * block. The string properties fill DTCLIENT, USERID, UBS.CHALLENGE, UBS.RESPONSE, UBS.SESSIONID,
 * LANGUAGE, APPID and APPVER. GENUSERKEY, COUNTRY and the FI block are fixed. ToString gives the
 * text sent, and ToLogString gives a copy with challenge and response masked.
 */
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class SignOnRequest
    {
        public string DtClient { get; set; }

        public string UserId { get; set; }

        public string UbsChallenge { get; set; }

        public string UbsResponse { get; set; }

        public string UbsSessionId { get; set; }

        public string UserPass { get; set; }

        public string LanguageCode { get; set; }

        public string ApplicationId { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Leaf elements carry no closing tag. The text ends with &lt;/SONRQ&gt; and a line break,
        /// which the callers rely on so that their closing tag starts on a new line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("<SONRQ>");
            messageBuilder.AppendFormat("<DTCLIENT>{0}", DtClient);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<USERID>{0}", UserId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.CHALLENGE>{0}", UbsChallenge);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.RESPONSE>{0}", UbsResponse);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.SESSIONID>{0}", UbsSessionId);
            messageBuilder.AppendLine();
            // USERPASS is written with the same fixed value in both methods.
            messageBuilder.AppendFormat("<USERPASS>{0}", "**");
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<GENUSERKEY>N");
            messageBuilder.AppendLine("<COUNTRY>CHE");
            messageBuilder.AppendFormat("<LANGUAGE>{0}", LanguageCode);
            messageBuilder.AppendLine();
            // The FI block's organisation and FID are constants, the same in every message.
            messageBuilder.AppendLine("<FI>");
            messageBuilder.AppendLine("<ORG>UBS AG");
            messageBuilder.AppendLine("<FID>8970");
            messageBuilder.AppendLine("</FI>");
            messageBuilder.AppendFormat("<APPID>{0}", ApplicationId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<APPVER>{0}", ApplicationVersion);
            


            messageBuilder.AppendLine();
            messageBuilder.AppendLine("</SONRQ>");
            return messageBuilder.ToString();
        }

        /// <summary>
        /// Same layout as ToString. Challenge and response become xxxx when set and stay empty when
        /// null or empty, so the log shows whether they were present without showing their values.
        /// User id and session id are logged as is.
        /// </summary>
        public string ToLogString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("<SONRQ>");
            messageBuilder.AppendFormat("<DTCLIENT>{0}", DtClient);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<USERID>{0}", UserId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.CHALLENGE>{0}", string.IsNullOrEmpty(UbsChallenge)?string.Empty:"xxxx");
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.RESPONSE>{0}", string.IsNullOrEmpty(UbsResponse) ? string.Empty : "xxxx");
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.SESSIONID>{0}", UbsSessionId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<USERPASS>{0}", "**");
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<GENUSERKEY>N");
            messageBuilder.AppendLine("<COUNTRY>CHE");
            messageBuilder.AppendFormat("<LANGUAGE>{0}", LanguageCode);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<FI>");
            messageBuilder.AppendLine("<ORG>UBS AG");
            messageBuilder.AppendLine("<FID>8970");
            messageBuilder.AppendLine("</FI>");
            messageBuilder.AppendFormat("<APPID>{0}", ApplicationId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<APPVER>{0}", ApplicationVersion);



            messageBuilder.AppendLine();
            messageBuilder.AppendLine("</SONRQ>");
            return messageBuilder.ToString();
        }
    }
}
