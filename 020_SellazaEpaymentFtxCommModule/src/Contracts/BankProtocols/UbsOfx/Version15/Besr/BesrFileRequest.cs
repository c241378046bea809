/*
 * Builds the text of a request for one BESR file: a sign-on block, then a payment transaction with
 * TRNUID and a PMTINFO2 aggregate that embeds UBS_BESRID. ToString gives the text to send and
 * ToLogString the text to log. They differ only in which sign-on method is used.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class BesrFileRequest
    {
        /// <summary>
        /// Only SignOnRequest is created here. UBS_BESRID must be set before either builder runs,
        /// or its ToString call throws NullReferenceException.
        /// </summary>
        public BesrFileRequest()
        {
            SignOnRequest = new SignOnRequest();
        }

        public SignOnRequest SignOnRequest { get; set; }

        public string TRNUID { get; set; }

        public string PMTTYPE { get; set; }

        public UBS_BESRID UBS_BESRID { get; set; }
        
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

            messageBuilder.AppendLine("<PMTTRNRQ>");
            // A null TRNUID writes the tag with no value.
            messageBuilder.AppendFormat("<TRNUID>{0}", TRNUID);
            messageBuilder.AppendLine();

            messageBuilder.AppendLine("<PMTRQ>");
            messageBuilder.AppendLine("<PMTINFO2>");
            // The payment type is a fixed value in the text.
            messageBuilder.AppendLine("<PMTTYPE>CHE.BESR");

            // UBS_BESRID.ToString writes its own opening and closing tags and ends with a line
            // break, so PMTINFO2 closes on a new line.
            messageBuilder.Append(UBS_BESRID.ToString());

            messageBuilder.AppendLine("</PMTINFO2>");
            messageBuilder.AppendLine("</PMTRQ>");
            messageBuilder.AppendLine("</PMTTRNRQ>");
            messageBuilder.AppendLine("</BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Same as ToString except for SignOnRequest.ToLogString, which masks challenge and
        /// response. The BESR identifier is written unmasked.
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

            messageBuilder.AppendLine("<PMTTRNRQ>");
            messageBuilder.AppendFormat("<TRNUID>{0}", TRNUID);
            messageBuilder.AppendLine();

            messageBuilder.AppendLine("<PMTRQ>");
            messageBuilder.AppendLine("<PMTINFO2>");
            messageBuilder.AppendLine("<PMTTYPE>CHE.BESR");

            messageBuilder.Append(UBS_BESRID.ToString());

            messageBuilder.AppendLine("</PMTINFO2>");
            messageBuilder.AppendLine("</PMTRQ>");
            messageBuilder.AppendLine("</PMTTRNRQ>");
            messageBuilder.AppendLine("</BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

    }
}
