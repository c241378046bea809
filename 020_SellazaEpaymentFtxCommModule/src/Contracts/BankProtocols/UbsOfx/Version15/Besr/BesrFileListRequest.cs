/*
 * Builds the text of a BESR file list request: a sign-on block, then a PMTSYNCRQ aggregate holding
 * TOKEN2, the BESR type and the account block. ToString gives the text to send and ToLogString the
 * text to log. They differ only in which sign-on method is used.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class BesrFileListRequest
    {
        /// <summary>
        /// Only SignOnRequest is created here. BANKACCTFROM must be set before either builder runs,
        /// or its ToString call throws NullReferenceException.
        /// </summary>
        public BesrFileListRequest()
        {
            SignOnRequest = new SignOnRequest();
        }

        public SignOnRequest SignOnRequest { get; set; }

        public string TOKEN2 { get; set; }
        public string UBS_BESRTYPE { get; set; }
        public BANKACCTFROM BANKACCTFROM { get; set; }

        public override string ToString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<OFX>");

            messageBuilder.AppendLine("<SIGNONMSGSRQV2>");
            string signOn = SignOnRequest.ToString();
            messageBuilder.Append(signOn);
            messageBuilder.AppendLine("</SIGNONMSGSRQV2>");
            
            messageBuilder.AppendLine("<BILLPAYMSGSRQV2>");

            messageBuilder.AppendLine("<PMTSYNCRQ>");
            // A null TOKEN2 or UBS_BESRTYPE writes the tag with no value.
            messageBuilder.AppendFormat("<TOKEN2>{0}", TOKEN2);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.BESRTYPE>{0}", UBS_BESRTYPE);
            messageBuilder.AppendLine();
            // The account block is appended with no added line break, so PMTSYNCRQ closes on a new
            // line only if that text ends with one.
            messageBuilder.Append(BANKACCTFROM.ToString());
            messageBuilder.AppendLine("</PMTSYNCRQ>");
            messageBuilder.AppendLine("</BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Matches ToString except that SignOnRequest.ToLogString supplies the sign-on block with
        /// challenge and response masked. The account block is written the same way in both
        /// methods.
        /// </summary>
        public string ToLogString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<OFX>");

            messageBuilder.AppendLine("<SIGNONMSGSRQV2>");
            string signOn = SignOnRequest.ToLogString();
            messageBuilder.Append(signOn);
            messageBuilder.AppendLine("</SIGNONMSGSRQV2>");

            messageBuilder.AppendLine("<BILLPAYMSGSRQV2>");

            messageBuilder.AppendLine("<PMTSYNCRQ>");
            messageBuilder.AppendFormat("<TOKEN2>{0}", TOKEN2);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.BESRTYPE>{0}", UBS_BESRTYPE);
            messageBuilder.AppendLine();
            messageBuilder.Append(BANKACCTFROM.ToString());
            messageBuilder.AppendLine("</PMTSYNCRQ>");
            messageBuilder.AppendLine("</BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

    }
}
