/*
 * Builds one text block from OFX account statements. The public GetContent gathers every statement
 * transaction response, skipping results with no response or an empty list. A private overload
 * serializes each item in order into an entry: the element's inner XML under a header with
 * position, bank id and account id, then a delimiter line. A failing item is logged and left out
 * while the loop continues.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.FileFormat
{
    public class Ofx : Contracts.BankProtocols.UbsOfx.Version211.IFileFormat
    {
        private IFtxLogManager _logger;
        private LogType _logType;
        public Ofx(IFtxLogManager logger, LogType logType)
        {
            _logger = logger;
            _logType = logType;
        }

        public async Task<string> GetContent(List<AccountStatementResult> statementList)
        {
            // Null or empty input yields an empty string without logging.
            if (statementList == null || statementList.Count == 0)
                return string.Empty;

            List<StatementTransactionResponse> stmtTrnRsLst = new List<StatementTransactionResponse>();

            foreach (AccountStatementResult item in statementList)
            {
                if (item.OfxAccountStatementResponse != null &&
                    item.OfxAccountStatementResponse.BankMsgsRsV1 != null &&
                    item.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList != null &&
                    item.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList.Count != 0)
                {
                    stmtTrnRsLst.AddRange(item.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList);
                }
            }

            return await GetContent(stmtTrnRsLst);
        }

        private async Task<string> GetContent(List<StatementTransactionResponse> stmtTrnRsLst)
        {
            StringBuilder sb = new StringBuilder();
            ExceptionDispatchInfo capturedException = null;

            // The header index is the position in the flattened list, so it counts across all
            // statements, not per account.
            for (int i = 0; i < stmtTrnRsLst.Count; ++i)
            {
                // Reset per item so an earlier item's error is not logged again.
                capturedException = null;
                try
                {
                    // Only the text between the StatementTransactionResponse tags is kept; a null
                    // StmtRs or BankAcctFrom on the next line throws and goes to the catch.
                    string stmtTrnRsXmlPiece = StringUtil.ExtractSubString(XmlUtil.Serialize<StatementTransactionResponse>(stmtTrnRsLst[i], Encoding.UTF8, true, false), "<StatementTransactionResponse>", "</StatementTransactionResponse>", 0);
                    string content = GetContent(i, stmtTrnRsLst[i].StmtRs.BankAcctFrom.BankId, stmtTrnRsLst[i].StmtRs.BankAcctFrom.AcctId, stmtTrnRsXmlPiece);
                    sb.Append(content);
                    sb.AppendLine();
                    sb.Append("<Delimiter>---------------------------------------------------------------------</Delimiter>");
                }
                catch (Exception exception)
                {
                    capturedException = ExceptionDispatchInfo.Capture(exception);
                }

                if (capturedException != null)
                {
                    await _logger.FatalExceptionTask(_logType, capturedException.SourceException, "Exception in Ofx.GetContent: TransactionId = \"{0}\"", stmtTrnRsLst[i].StmtRs != null ? stmtTrnRsLst[i].TransactionId : string.Empty);
                }
            }

            return sb.ToString();
        }

        private string GetContent(int index, string bankId, string accountId, string statementTransactionResponseXml)
        {
            // Index 2, bank id "230" and account "12-34" give a newline, "[index: 2; bc: 230;
            // account: 12-34]", a newline, then the XML in double quotes.
            string result = string.Format("\n[index: {0}; bc: {1}; account: {2}]\n\"{3}\"", index, bankId, accountId, statementTransactionResponseXml);
            return result;
        }
    }
}
