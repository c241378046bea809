/*
 * Turns UBS OFX statement responses into MT94X-style text. The list overload takes each download
 * response's transaction response and passes its STMTRS to the abstract single-statement
 * GetContent that a subclass implements. The non-empty results are joined in input order. The
 * protected helpers format the tagged lines and derive currency, decimal places, order number,
 * memo and detail text for those subclasses.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.FileFormat;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes.FileFormat
{
    public abstract class Mt94XBase : IFileFormat
    {
        /// <summary>
        /// Renders one statement; a null or empty result makes the list overload leave that
        /// statement out.
        /// </summary>
        public abstract string GetContent(STMTRS statementResponse);

        public string GetContent(List<AccountStatementDownloadResponse> statementList)
        {
            StringBuilder fileContent = new StringBuilder();

            foreach (var accountStmtResponse in statementList)
            {
                // A response with no transaction response is skipped instead of failing the whole
                // file.
                var stmtResponse = accountStmtResponse.Get_STMTTRNRS();
                if(stmtResponse == null)
                    continue;
                var stmt = GetContent(stmtResponse.STMTRS);
                if (!string.IsNullOrEmpty(stmt))
                {
                    // Results are joined with nothing between them, so each subclass result must
                    // end with its own line break.
                    fileContent.Append(stmt);
                }
            }

            return fileContent.ToString();
        }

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
        /// The balance type goes between the tag and the colon, so "M" yields ":60M:"; the other
        /// parts are joined without separators, so any padding or decimal format must already be in
        /// the arguments.
        /// </summary>
        protected string Get60Line(string balanceType, string sign, string transactionDate, string accountCurrency, string startBalance)
        {
            return string.Format(":60{0}:{1}{2}{3}{4}", balanceType, sign, transactionDate, accountCurrency, startBalance);
        }

        protected string Get61Line(string currencyDate, string transactionDate, string sign, string accountCurrencyCode, string amount, string mt940Buchungsschluessel, string mt940_referenz, string bankReference)
        {
            // Everything before the bank reference runs together; only "//" separates it.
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

        protected string GetAccountCurrency(STMTRS accountStatement)
        {
            string accountCurrency;
            // A longer CURDEF such as "EUR:2" is cut to "EUR", exactly three characters pass
            // through, and anything shorter falls back to CHF.
            if (accountStatement.CURDEF.Length < 3)
            {
                accountCurrency = "CHF";
            }
            else if (accountStatement.CURDEF.Length > 3)
            {
                accountCurrency = accountStatement.CURDEF.Substring(0, 3);
            }
            else
            {
                accountCurrency = accountStatement.CURDEF;
            }

            return accountCurrency;
        }

        protected int GetDecimalPlacesOfAccountCurrency(STMTRS accountStatement)
        {
            int decimals;
            // With no colon the index is -1 and the whole CURDEF is parsed, so "CHF" fails and
            // yields 2, while "JPY:0" parses "0".
            var separatorIndex = accountStatement.CURDEF.IndexOf(":", StringComparison.Ordinal);
            bool parsed = int.TryParse(accountStatement.CURDEF.Substring(separatorIndex+1), out decimals);

            // A failed parse ends up as 2; an explicit zero is kept for zero-decimal currencies.
            if (!parsed)
            {
                decimals = 2;
            }
            return decimals;
        }

        protected string GetAuftragsNummer(string buchungsDatum)
        {
            // Throws FormatException unless the input is exactly yyyyMMdd; the result is the day
            // of the year, 1 to 366, as text.
            return DateTime.ParseExact(buchungsDatum, "yyyyMMdd", CultureInfo.InvariantCulture).DayOfYear.ToString();
        }

        protected string GetFieldMemo(STMTTRN bankTran)
        {
            // Both memos are right-trimmed, joined by a space and left-trimmed, so an empty MEMO
            // with MEMO2 "XYZ" gives "XYZ".
            return (bankTran.MEMO.TrimEnd() + " " + bankTran.MEMO2.TrimEnd()).TrimStart();
        }

        protected List<string> GetMt940InfoList(List<UBS_DETAILITEM> detailItems, string fieldMemo)
        {
            // The memo, if any, comes first; detail items follow in order, and any whose trimmed
            // text is empty are dropped.
            var mt940InfoList = new List<string>();
            if (!string.IsNullOrEmpty(fieldMemo))
            {
                mt940InfoList.Add(fieldMemo);
            }

            if (detailItems != null && detailItems.Count > 0)
            {
                foreach (var bankTranDetailItem in detailItems)
                {
                    string bookingText = bankTranDetailItem.BOOKINGTEXT.TrimEnd();
                    if(string.IsNullOrEmpty(bookingText))
                        continue;
                    // Only BOOKING items get currency and amount: "Fee" with UBS_CURDEF "EUR:2"
                    // and no FINALAMT gives "Fee EUR 0.00".
                    if (bankTranDetailItem.TRNTYPE == "BOOKING")
                    {
                        string curdef = "CHF";
                        if (!string.IsNullOrEmpty(bankTranDetailItem.UBS_CURDEF))
                        {
                            // Split returns at least one element, so the first element is the text
                            // before any colon.
                            var curDefSplit = bankTranDetailItem.UBS_CURDEF.Split(':');
                            if (curDefSplit != null && curDefSplit.Length > 0)
                            {
                                curdef = curDefSplit[0];
                            }
                        }

                        var finalAmt = "0.00";
                        if(!string.IsNullOrEmpty(bankTranDetailItem.FINALAMT))
                        {
                            finalAmt = bankTranDetailItem.FINALAMT;
                        }
                        mt940InfoList.Add(string.Format("{0} {1} {2}", bookingText, curdef, finalAmt));
                    }
                    else
                    {
                        mt940InfoList.Add(bookingText);
                    }

                }
            }
            return mt940InfoList;
        }

        /// <summary>The value date, or the posting date where no value date is given.</summary>
        protected static string GetValueDate(STMTTRN bankTran)
        {
            return string.IsNullOrEmpty(bankTran.DTUSER) ? bankTran.DTPOSTED : bankTran.DTUSER;
        }
    }
}
