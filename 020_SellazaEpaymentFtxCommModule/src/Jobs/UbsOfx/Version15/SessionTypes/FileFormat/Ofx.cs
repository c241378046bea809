/*
 * Wraps each downloaded statement's raw account data in a readable text block. A header gives the
 * block's position, bank id and account id, and a delimiter line follows each block.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.FileFormat;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes.FileFormat
{
    public class Ofx : IFileFormat
    {
        public string GetContent(List<AccountStatementDownloadResponse> statementList)
        {
            StringBuilder accountStatementContent = new StringBuilder();

            for (int index = 0; index < statementList.Count; index++)
            {
                string accountStatement = GetContent(index, statementList[index]);
                accountStatementContent.Append(accountStatement);
                // The delimiter has no trailing line break; the next block's leading "\n" from the
                // per-statement overload starts it on a new line.
                accountStatementContent.AppendLine();
                accountStatementContent.Append(
                    "<Delimiter>---------------------------------------------------------------------</Delimiter>");
            }

            return accountStatementContent.ToString();
        }

        public string GetContent(int index, AccountStatementDownloadResponse statement)
        {
            // For index 0 this gives a newline, "[index: 0; bc: …; account: …]", another newline
            // and the account data in double quotes.
            return string.Format("\n[index: {0}; bc: {1}; account: {2}]\n\"{3}\"", index, statement.BankId, statement.AccountId, statement.AccountData);
        }
    }
}
