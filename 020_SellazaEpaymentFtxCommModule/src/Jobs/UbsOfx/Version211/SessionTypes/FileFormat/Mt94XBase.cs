/*
 * Shared base for the MT940 and MT942 writers, turning downloaded OFX account statement results
 * into one concatenated text. The public overloads drop failed results and failed statement
 * responses, then hand each remaining StmtRs to the subclass's GetContent. The protected helpers
 * build the tagged lines (:20, :25, :28, :60, :61, :62, :86) and the day-of-year order number.
 * They also produce the untagged detail lines that the subclasses assemble.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.FileFormat
{
    public abstract class Mt94XBase : IFileFormat
    {
        protected abstract string GetContent(StatementResponse statementResponse);

        /// <summary>
        /// Returns empty when the result failed anywhere up the chain: a non-zero result code, a
        /// sign-on status other than "0", or no statement responses. Within a good result, each
        /// statement response with status "0" is rendered and the others are skipped without
        /// output.
        /// </summary>
        public string GetContent(AccountStatementResult statementResult)
        {
            if (statementResult == null || statementResult.OfxAccountStatementResponse==null
                || statementResult.Result.ResultCode != 0 || statementResult.OfxAccountStatementResponse.SignOnMsgsRsV1 == null
                || statementResult.OfxAccountStatementResponse.SignOnMsgsRsV1.SignOnResponse.Status.Code != "0"
                || statementResult.OfxAccountStatementResponse.BankMsgsRsV1 == null || statementResult.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList == null
                || statementResult.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList.Count == 0)
            {
                return string.Empty;
            }
            var builder = new StringBuilder();
            foreach (var statementResponse in statementResult.OfxAccountStatementResponse.BankMsgsRsV1.StmtTrnRsList)
            {
                if (statementResponse.Status.Code == "0")
                {
                    builder.Append(GetContent(statementResponse.StmtRs));
                }
            }

            return builder.ToString();
        }


        /// <summary>
        /// Contains no await, so it runs synchronously and returns a completed task. The list must
        /// not be null. Results are appended in list order, and empty ones add nothing.
        /// </summary>
        public async Task<string> GetContent(List<AccountStatementResult> statementList)
        {
            var contentBuilder = new StringBuilder();
            foreach (var statement in statementList)
            {
                var partialContent = GetContent(statement);
                if (!string.IsNullOrEmpty(partialContent))
                {
                    contentBuilder.Append(partialContent);
                }
            }
            return contentBuilder.ToString();
        }

        /// <summary>
        /// Turns detail items into free-text lines, dropping any whose trimmed description is
        /// empty. BOOKING items get currency and amount appended, defaulting to CHF and 0.00. E.g.
        /// a description " Fee " with neither value becomes "Fee CHF 0.00". Returns an empty list
        /// rather than null when there are no items.
        /// </summary>
        protected List<string> GetMt940InfoList(List<UbsStmtTrnDetail> detailItems)
        {
            var list = new List<string>();
            if (detailItems != null && detailItems.Count > 0)
            {
                foreach (var detail in detailItems)
                {
                    var content = (string.IsNullOrEmpty(detail.UbsDesc) ? string.Empty : detail.UbsDesc.Trim());
                    if (!string.IsNullOrEmpty(content))
                    {
                        if (detail.UbsType == "BOOKING")
                        {
                            var curDef = (string.IsNullOrEmpty(detail.UbsCurDef) ? "CHF" : detail.UbsCurDef);
                            var amount = "0.00";
                            if (!string.IsNullOrEmpty(detail.UbsAmt))
                            {
                                amount = detail.UbsAmt;
                            }
                            list.Add(string.Format("{0} {1} {2}", content, curDef, amount));
                        }
                        else
                        {
                            list.Add(content);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The line builders only concatenate tag and values, with no padding, length limits or
        /// escaping, so callers pass values already in final form.
        /// </summary>
        protected string Get20Line(string contractReference)
        {
            return string.Format(":20:{0}", contractReference);
        }

        protected string Get25Line(string bankId, string accountId)
        {
            return string.Format(":25:{0}/{1}", bankId, accountId);
        }

        protected virtual string Get28Line(string orderNumber)
        {
            return string.Format(":28:{0}", orderNumber);
        }

        /// <summary>
        /// The balance type is appended to the tag itself, followed by the sign letter, the yyMMdd
        /// date, the currency and the comma-formatted amount.
        /// </summary>
        protected string Get60Line(string balanceType, string sign, string transactionDate, string accountCurrency, string startBalance)
        {
            return string.Format(":60{0}:{1}{2}{3}{4}", balanceType, sign, transactionDate, accountCurrency, startBalance);
        }

        protected string Get61Line(string currencyDate, string transactionDate, string sign, string accountCurrencyCode, string amount, string mt940Buchungsschluessel, string mt940_referenz,string bankReference)
        {
            // "//" always separates the reference from the bank reference, even when the bank
            // reference is empty, as it is in both callers.
            return string.Format(":61:{0}{1}{2}{3}{4}{5}{6}//{7}", currencyDate, transactionDate, sign, accountCurrencyCode, amount, mt940Buchungsschluessel, mt940_referenz, bankReference);
        }

        protected string Get62Line(string balanceType, string sign, string currentTranDate, string accountCurrency, string total)
        {
            return string.Format(":62{0}:{1}{2}{3}{4}", balanceType, sign, currentTranDate, accountCurrency, total);
        }

        protected string Get86Line(string transactionText)
        {
            return string.Format(":86:{0}", transactionText);
        }

        /// <summary>
        /// Returns the one-based day of the year of the yyyyMMdd prefix, unpadded ("1" for the
        /// first of January). Shorter input gives an empty order number, and an invalid date makes
        /// ParseExact throw FormatException.
        /// </summary>
        protected string GetAuftragsNummer(string buchungsDatum)
        {
            if (buchungsDatum.Length < 8)
            {
                return string.Empty;
            }
            var dateTime = DateTime.ParseExact(buchungsDatum.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            return dateTime.DayOfYear.ToString();
        }

        
	}
}
