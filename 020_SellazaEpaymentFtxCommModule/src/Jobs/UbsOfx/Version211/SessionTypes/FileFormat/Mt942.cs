/*
 * Renders OFX statement responses as MT942 text that only covers transactions dated on or after
 * today's local date. Each date change among those transactions writes a header with :20, :25,
 * :28C, two fixed :34F lines and a :13D timestamp. Older transactions produce no text but still
 * advance the current-date marker. One TransactionCalculator per statement response counts debits
 * and credits and sums their amounts. After the last transaction, GetContent appends :90D and :90C
 * summary lines from those counts and sums.
 */
using System;
using System.Globalization;
using System.Text;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.FileFormat
{
	public class Mt942 : Mt94XBase
	{
	    protected override string GetContent(StatementResponse statementResponse)
		{
            // An empty or missing transaction list yields no text for this statement response, and
            // therefore no :90 lines either.
            if (statementResponse == null || statementResponse.BankTranList == null || statementResponse.BankTranList.StmtTrn == null || statementResponse.BankTranList.StmtTrn.Count == 0)
			{
				return string.Empty;
			}


			var contentBuilder = new StringBuilder();
            var currentTranDate = "*";
			// Never cleared within this method, so the :90 counts and sums cover every emitted
			// transaction of the statement response, across all its date blocks.
			var calculator = new TransactionCalculator();
			foreach (var transaction in statementResponse.BankTranList.StmtTrn)
			{
                var transactionDate = (string.IsNullOrEmpty(transaction.DtUser) ? transaction.DtPosted : transaction.DtUser);
				transactionDate = transactionDate.Substring(0, 8);
				// Passes the previous transaction's date, so a header is written only when the
				// date changes. The marker advances even for transactions skipped as too old.
				string content = GetContentWithoutTotalLine(statementResponse.CurDef, statementResponse.BankAcctFrom,currentTranDate, transaction, calculator);
				contentBuilder.Append(content);
                currentTranDate = transactionDate;
			}

            // Each summary line is written only when at least one transaction of that sign was
            // emitted. E.g. amounts -10.00 and -5.50 with CurDef CHF give ":90D:2CHF15,50" and no
            // :90C line.
            if (calculator.AnzahlDUmsaetze > 0)
            {
                string compileDLine = Get90Line('D', calculator.AnzahlDUmsaetze, statementResponse.CurDef, calculator.DebitTotalToString());
                contentBuilder.Append(compileDLine);
                contentBuilder.AppendLine();
            }
            if (calculator.AnzahlCUmsaetze > 0)
            {
                string compileCLine = Get90Line('C', calculator.AnzahlCUmsaetze, statementResponse.CurDef, calculator.CreditTotalToString());
                contentBuilder.Append(compileCLine);
                contentBuilder.AppendLine();
            }

            return contentBuilder.ToString();
		}

        /// <summary>
        /// Returns either nothing, or an optional header plus the :61, :86 and detail lines of one
        /// transaction, depending on whether its date is today or later.
        /// </summary>
        private string GetContentWithoutTotalLine(string accountCurrency, BankAccount bankAcctFrom, string currentBchDate, StatementTransaction statementTransaction, TransactionCalculator calculator)
        {
            var transactionDate = (string.IsNullOrEmpty(statementTransaction.DtUser) ? statementTransaction.DtPosted : statementTransaction.DtUser);
            transactionDate = transactionDate.Substring(0, 8);
            var builder = new StringBuilder();
            // Formatting and reparsing both dates as yyyyMMdd drops the time of day, so the
            // comparison is by calendar date on the local clock.
            var currDate = DateTime.Now.ToString("yyyyMMdd");
            var tranDate = DateTime.ParseExact(transactionDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            var todayDate = DateTime.ParseExact(currDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            var compileTransaction = tranDate >= todayDate;
            // A header is written only for a date change to a current or future date; older dates
            // never get one.
            if (currentBchDate != transactionDate)
            {
                if (tranDate >= todayDate)
                {
                    builder.AppendLine();
                    builder.AppendLine();
                    builder.Append(Get20Line("FTXSTARTUMS"));
                    builder.AppendLine();
                    builder.Append(Get25Line(string.IsNullOrEmpty(bankAcctFrom.BankId) ? "230" : bankAcctFrom.BankId, bankAcctFrom.AcctId ?? string.Empty));
                    builder.AppendLine();
                    var mt940AuftragsNr = GetAuftragsNummer(transactionDate);
                    builder.Append(Get28Line(mt940AuftragsNr));

                    builder.AppendLine();

                    // The :34F lines, including their currency, are fixed text independent of
                    // CurDef. The :13D line carries the current local time as yyMMddHHmm followed
                    // by a fixed suffix.
                    builder.AppendLine(":34F:CHFD0,00");
                    builder.AppendLine(":34F:CHFC0,00");
                    builder.AppendFormat(":13D:{0}+0100", DateTime.Now.ToString("yyMMddHHmm"));
                    builder.AppendLine();
                }

            }
            if (!compileTransaction)
            {
                return builder.ToString();
            }
            var transactionAmount = (string.IsNullOrEmpty(statementTransaction.TrnAmt) ? "0.00" : statementTransaction.TrnAmt);
            // Add updates the running total. AddUmsatzBetrag4VM below feeds the counts and the
            // debit and credit sums used by the :90 lines.
            calculator.Add(transactionAmount);
            char sign;
            // Same sign rule as MT940: a leading '-' makes a debit and is stripped before
            // counting, so the debit sum accumulates positive numbers.
            if (transactionAmount[0] == '-')
            {
                transactionAmount = transactionAmount.Substring(1);
                sign = 'D';
            }
            else
            {
                sign = 'C';
            }
            // Receives the unsigned amount while it still has its decimal point, before the comma
            // conversion below. With the invariant culture, a comma would be read as a thousands
            // separator.
            calculator.AddUmsatzBetrag4VM(sign, transactionAmount);

            transactionAmount = transactionAmount.Replace('.', ',');
            // Field layout matches the MT940 :61 line: DtPosted as yyMMdd, block date as MMdd,
            // sign, third character of the currency code, amount, then the fixed key and
            // reference.
            var line61 = Get61Line(statementTransaction.DtPosted.Substring(2, 6), transactionDate.Substring(4, 4), sign.ToString(), accountCurrency.Substring(2, 1), transactionAmount, Mt940Constants.BUCHUNGSSCHLUESSEL, Mt940Constants.REFERENCE,string.Empty);
            builder.Append(line61);
            builder.AppendLine();
            string line86 = Get86Line((statementTransaction.Memo ?? string.Empty));
            builder.Append(line86);
            builder.AppendLine();

            if (statementTransaction.UbsMemoList != null && statementTransaction.UbsMemoList.UbsMemoItems != null && statementTransaction.UbsMemoList.UbsMemoItems != null)
            {
                foreach (var ubsMemo in statementTransaction.UbsMemoList.UbsMemoItems)
                {
                    builder.AppendFormat("{0}", ubsMemo.UbsMemo);
                    builder.AppendLine();
                }
            }
            var info = GetMt940InfoList(statementTransaction.UbsStmtTrnDetailList);
            if (info != null && info.Count > 0)
            {
                foreach (var oneLine in info)
                {
                    builder.AppendFormat("{0}", oneLine);
                    builder.AppendLine();
                }
            }

            return builder.ToString();
        }
        /// <summary>
        /// Overrides the base tag to :28C and appends "/1" after the day-of-year number of the
        /// block date.
        /// </summary>
        protected override string Get28Line(string mt940_auftragsnr)
        {
            return string.Format(":28C:{0}/1", mt940_auftragsnr);
        }

        /// <summary>
        /// Joins the count, currency and comma-formatted total directly after the :90D or :90C tag,
        /// with no separators between them.
        /// </summary>
        private string Get90Line(char sign, long anzahlCUmsaetze, string currency, string total)
        {
            return string.Format(":90{0}:{1}{2}{3}", sign, anzahlCUmsaetze, currency, total);
        }
	}
}
