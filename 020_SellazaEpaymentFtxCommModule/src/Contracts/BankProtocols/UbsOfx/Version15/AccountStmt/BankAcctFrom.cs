/*
 * Holds the bank ID, account ID and account type from an OFX 1.5 statement block, and converts
 * them to and from tag-per-line text. ToString writes an opening tag, then one line per field with
 * no closing tag, then a closing tag. GetBankAcctFrom reads such text back by scanning its lines
 * for each field tag. Text written by ToString therefore parses back into the same three values,
 * apart from surrounding whitespace.
 */
using System;
using System.Linq;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt
{
    public class BANKACCTFROM
    {
        public string BANKID { get; set; }
        public string ACCTID { get; set; }
        public string ACCTTYPE2 { get; set; }

        /// <summary>
        /// Leaf elements get no closing tag. A null property yields the bare tag with nothing after
        /// it.
        /// </summary>
        public override string ToString()
        {
            var output = new StringBuilder();
            output.AppendLine("<BANKACCTFROM>");
            output.AppendFormat("<BANKID>{0}", this.BANKID);
            output.AppendLine();
            output.AppendFormat("<ACCTID>{0}", this.ACCTID);
            output.AppendLine();
            output.AppendFormat("<ACCTTYPE2>{0}", this.ACCTTYPE2);
            output.AppendLine();
            output.AppendLine("</BANKACCTFROM>");

            return output.ToString();
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise it returns an object whose fields stay
        /// null when their tag line is absent.
        /// </summary>
        public static BANKACCTFROM GetBankAcctFrom(string bankAcctFromTag)
        {
            BANKACCTFROM bankAcctFrom = null;
            if (!string.IsNullOrEmpty(bankAcctFromTag))
            {
                bankAcctFrom = new BANKACCTFROM();
                // Splitting on \n alone leaves any \r at the end of each line. The Trim calls
                // below remove it together with any indentation.
                var lines = bankAcctFromTag.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                // Only the first line that starts with the tag counts, so a duplicate tag is
                // ignored.
                var lineBankId = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<BANKID>"));
                if (!string.IsNullOrEmpty(lineBankId))
                {
                    bankAcctFrom.BANKID = lineBankId.Trim().Replace("<BANKID>", "");
                }

                var lineAcctId = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<ACCTID>"));
                if (!string.IsNullOrEmpty(lineAcctId))
                {
                    bankAcctFrom.ACCTID = lineAcctId.Trim().Replace("<ACCTID>", "");
                }

                var lineAccType = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<ACCTTYPE2>"));
                if (!string.IsNullOrEmpty(lineAccType))
                {
                    bankAcctFrom.ACCTTYPE2 = lineAccType.Trim().Replace("<ACCTTYPE2>", "");
                }
            }

            return bankAcctFrom;
        }
    }
}
