/*
 * Builds an account-list request in OFX-style tagged text, where a leaf tag is followed directly
 * by its value with no closing tag. The sign-on block comes from SignOnRequest. A signup block
 * then asks for account info with a transaction ID, a DTACCTUP value and balances. The two string
 * methods build the same layout and differ only in which SignOnRequest method fills the sign-on
 * block, so a change to one must be made in the other as well.
 */
using System.Text;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class AccountListRequest
    {
        public AccountListRequest()
        {
            // SignOnRequest is created up front so that both string methods can call into it.
            // Setting it to null would make them throw.
            SignOnRequest = new SignOnRequest();
        }

        public SignOnRequest SignOnRequest { get; set; }

        public string TransactionId { get; set; }

        public string DtAccTup { get; set; }


        /// <summary>
        /// Get or convert to printable string
        /// </summary>
        /// <returns>Printable string</returns>
        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();
            strBld.AppendLine("<OFX>");
            strBld.AppendLine("<SIGNONMSGSRQV2>");
            // This uses Append, not AppendLine, so the sign-on text must end with its own line
            // break for the closing tag to start on a new line.
            strBld.Append(SignOnRequest.ToString());
            strBld.AppendLine("</SIGNONMSGSRQV2>");

            strBld.AppendLine("<SIGNUPMSGSRQV1>");

            strBld.AppendLine("<ACCTINFOTRNRQ>");
            // AppendFormat writes the tag and its value, and AppendLine ends the line. A null
            // TransactionId leaves a bare tag. For example, T1 and D1 give the lines <TRNUID>T1
            // and <DTACCTUP>D1.
            strBld.AppendFormat("<TRNUID>{0}", TransactionId);
            strBld.AppendLine();
            strBld.AppendLine("<ACCTINFORQ>");
            strBld.AppendFormat("<DTACCTUP>{0}", DtAccTup);
            strBld.AppendLine();

            strBld.AppendLine("<BALLIST>Y");

            strBld.AppendLine("</ACCTINFORQ>");
            strBld.AppendLine("</ACCTINFOTRNRQ>");
            strBld.AppendLine("</SIGNUPMSGSRQV1>");

            strBld.AppendLine("</OFX>");
            return strBld.ToString();
        }

        /// <summary>
        /// Get printable string which shall be used for logging
        /// </summary>
        /// <returns>Printable string</returns>
        public string ToLogString()
        {
            StringBuilder strBld = new StringBuilder();
            strBld.AppendLine("<OFX>");
            strBld.AppendLine("<SIGNONMSGSRQV2>");
            strBld.Append(SignOnRequest.ToLogString());
            strBld.AppendLine("</SIGNONMSGSRQV2>");

            strBld.AppendLine("<SIGNUPMSGSRQV1>");

            strBld.AppendLine("<ACCTINFOTRNRQ>");
            strBld.AppendFormat("<TRNUID>{0}", TransactionId);
            strBld.AppendLine();
            strBld.AppendLine("<ACCTINFORQ>");
            strBld.AppendFormat("<DTACCTUP>{0}", DtAccTup);
            strBld.AppendLine();

            strBld.AppendLine("<BALLIST>Y");

            strBld.AppendLine("</ACCTINFORQ>");
            strBld.AppendLine("</ACCTINFOTRNRQ>");
            strBld.AppendLine("</SIGNUPMSGSRQV1>");

            strBld.AppendLine("</OFX>");
            return strBld.ToString();
        }

    }
}
