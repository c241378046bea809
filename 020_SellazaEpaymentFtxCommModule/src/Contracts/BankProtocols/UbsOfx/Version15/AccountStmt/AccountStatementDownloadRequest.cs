/*
 * Builds the text of a statement download request: a sign-on block, then a statement request for
 * one account and date range that asks for all transactions. ToString produces the text to send
 * and ToLogString the text to log. The two differ only in which SignOnRequest method supplies the
 * sign-on block. The constructor creates an empty SignOnRequest, so callers usually fill its
 * properties rather than replace it.
 */
using System;
using System.Linq;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt
{
    public class AccountStatementDownloadRequest
    {
        /// <summary>
        /// Creates SignOnRequest up front so both builders can call into it. If the setter is later
        /// given null, both builders throw NullReferenceException.
        /// </summary>
        public AccountStatementDownloadRequest()
        {
            SignOnRequest = new SignOnRequest();
        }

        public SignOnRequest SignOnRequest { get; set; }

        public string TransactionId { get; set; }

        public string BankId { get; set; }

        public string AccountId { get; set; }

        public DateTime DtStart { get; set; }

        public DateTime DtEnd { get; set; }
        
        /// <summary>
        /// Writes SGML-style text: leaf elements such as TRNUID carry their value with no closing
        /// tag, and only aggregates such as STMTRQ are closed. The text starts with an empty line,
        /// and each element sits on its own line.
        /// </summary>
        public override string ToString()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<OFX>");

            messageBuilder.AppendLine("<SIGNONMSGSRQV2>");
            // The sign-on text is appended as is. SignOnRequest ends it with a line break, so the
            // closing SIGNONMSGSRQV2 tag starts on a new line.
            string signOn = SignOnRequest.ToString();
            messageBuilder.Append(signOn);
            messageBuilder.AppendLine("</SIGNONMSGSRQV2>");
            
            messageBuilder.AppendLine("<BANKMSGSRQV2>");
            messageBuilder.AppendLine("<STMTTRNRQ>");
            // A null TransactionId, BankId or AccountId gives a tag with no value rather than an
            // error, because AppendFormat writes null arguments as empty text.
            messageBuilder.AppendFormat("<TRNUID>{0}", TransactionId);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<STMTRQ>");
            messageBuilder.AppendLine("<BANKACCTFROM>");
            messageBuilder.AppendFormat("<BANKID>{0}", BankId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<ACCTID>{0}", AccountId);
            messageBuilder.AppendLine();
            // The account type is fixed, whatever account is set.
            messageBuilder.AppendLine("<ACCTTYPE2>CHECKING");
            messageBuilder.AppendLine("</BANKACCTFROM>");
            messageBuilder.AppendLine("<INCTRAN>");
            // Dates go out as eight digits of year, month and day, so any time of day in DtStart
            // and DtEnd is dropped.
            messageBuilder.AppendFormat("<DTSTART>{0}", DtStart.ToString("yyyyMMdd"));
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<DTEND>{0}", DtEnd.ToString("yyyyMMdd"));
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<INCLUDE>ALL_TRANSACTIONS");
            messageBuilder.AppendLine("</INCTRAN>");
            messageBuilder.AppendLine("</STMTRQ>");
            messageBuilder.AppendLine("</STMTTRNRQ>");
            messageBuilder.AppendLine("</BANKMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Same layout as ToString, except that the sign-on block comes from
        /// SignOnRequest.ToLogString, which masks challenge and response. Change both methods
        /// together when the layout changes.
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

            messageBuilder.AppendLine("<BANKMSGSRQV2>");
            messageBuilder.AppendLine("<STMTTRNRQ>");
            messageBuilder.AppendFormat("<TRNUID>{0}", TransactionId);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<STMTRQ>");
            messageBuilder.AppendLine("<BANKACCTFROM>");
            messageBuilder.AppendFormat("<BANKID>{0}", BankId);
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<ACCTID>{0}", AccountId);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<ACCTTYPE2>CHECKING");
            messageBuilder.AppendLine("</BANKACCTFROM>");
            messageBuilder.AppendLine("<INCTRAN>");
            messageBuilder.AppendFormat("<DTSTART>{0}", DtStart.ToString("yyyyMMdd"));
            messageBuilder.AppendLine();
            messageBuilder.AppendFormat("<DTEND>{0}", DtEnd.ToString("yyyyMMdd"));
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("<INCLUDE>ALL_TRANSACTIONS");
            messageBuilder.AppendLine("</INCTRAN>");
            messageBuilder.AppendLine("</STMTRQ>");
            messageBuilder.AppendLine("</STMTTRNRQ>");
            messageBuilder.AppendLine("</BANKMSGSRQV2>");
            messageBuilder.AppendLine("</OFX>");

            return messageBuilder.ToString();
        }

    }
}
