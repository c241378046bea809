/*
 * Builds the text of a DTA upload: a sign-on block, then a payment transaction whose PMTINFO2
 * carries the PmtNotification value, the file name and the file content. ToString gives the text
 * to send and ToLogString the text to log.
 */
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class DtaUploadRequest
    {
        /// <summary>
        /// No constructor creates this property. It must be set before either builder runs, or the
        /// call into it throws NullReferenceException.
        /// </summary>
        public SignOnRequest SignOnRequest { get; set; }

        public string TransactionId { get; set; }

        public string DtaFileName { get; set; }

        public string DtaFileContent { get; set; }

        public string PmtNotification { get; set; }

        /// <summary>
        /// Unlike ToLogString and the other request builders, this text starts directly with
        /// &lt;OFX&gt;, with no leading empty line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("<OFX>");
            messageBuilder.AppendLine("<SIGNONMSGSRQV2>");
            messageBuilder.Append(SignOnRequest.ToString());
            messageBuilder.AppendLine("</SIGNONMSGSRQV2>");
            messageBuilder.AppendLine("<BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("<PMTTRNRQ>");
            messageBuilder.AppendFormat("<TRNUID>{0}", TransactionId);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<PMTRQ>");
            messageBuilder.AppendLine("<PMTINFO2>");
            // The payment type is a fixed value in the text.
            messageBuilder.AppendLine("<PMTTYPE>CHE.DTA");
            messageBuilder.AppendFormat("<UBS.PMTNOTIFICATION>{0}", PmtNotification);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.DTAFILENAME>{0}", DtaFileName);
            messageBuilder.AppendLine();
            // The content is placed after the tag as is. Any line breaks inside it stay in the
            // message, so the value spans as many lines as the content does.
            messageBuilder.AppendFormat("<UBS.DTA>{0}", DtaFileContent);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("</PMTINFO2>");
            messageBuilder.AppendLine("</PMTRQ>");
            messageBuilder.AppendLine("</PMTTRNRQ>");
            messageBuilder.AppendLine("</BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Differs from ToString in two ways: it adds a leading empty line, and its sign-on block
        /// is masked. The DTA content is logged in full, so a large file makes a large log entry.
        /// </summary>
        public string ToLogString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<OFX>");
            messageBuilder.AppendLine("<SIGNONMSGSRQV2>");
            messageBuilder.Append(SignOnRequest.ToLogString());
            messageBuilder.AppendLine("</SIGNONMSGSRQV2>");
            messageBuilder.AppendLine("<BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("<PMTTRNRQ>");
            messageBuilder.AppendFormat("<TRNUID>{0}", TransactionId);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<PMTRQ>");
            messageBuilder.AppendLine("<PMTINFO2>");
            messageBuilder.AppendLine("<PMTTYPE>CHE.DTA");
            messageBuilder.AppendFormat("<UBS.PMTNOTIFICATION>{0}", PmtNotification);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.DTAFILENAME>{0}", DtaFileName);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<UBS.DTA>{0}", DtaFileContent);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("</PMTINFO2>");
            messageBuilder.AppendLine("</PMTRQ>");
            messageBuilder.AppendLine("</PMTTRNRQ>");
            messageBuilder.AppendLine("</BILLPAYMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

    }
}
