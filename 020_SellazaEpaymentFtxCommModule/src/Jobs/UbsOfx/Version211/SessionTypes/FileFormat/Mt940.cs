/*
 * Renders each OFX statement response as MT940 text, with one block per run of transactions that
 * share a booking date. GetContent first works back from the ledger balance to an opening balance,
 * then stores on every transaction the balance in force before it. A second pass calls
 * GetContentWithoutTotalLine for each transaction. That helper writes a :20/:25/:28/:60 header
 * whenever the date changes, followed by the :61, :86 and detail lines. GetContent writes a :62
 * closing line before each new date and after the last transaction. A single TransactionCalculator
 * carries the running balance between the two methods, so transactions must arrive grouped by
 * date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.FileFormat
{
	public class Mt940 : Mt94XBase
	{
	    /// <summary>
	    /// Works backwards from the ledger balance: subtracts every transaction amount, then adds
	    /// the ledger amount, which gives the balance before the first transaction. E.g. ledger
	    /// 100.00 with amounts 30.00 and -10.00 gives 0 - 30 + 10 + 100 = 80.00. Empty amounts
	    /// count as zero, and an unparsable amount throws FormatException from the calculator.
	    /// </summary>
	    private decimal GetStartBalance(List<StatementTransaction> transactions,LedgerBalance ledgerBalance)
		{
			var calculator = new TransactionCalculator();
			foreach (var transaction in transactions)
			{
				calculator.Sub(string.IsNullOrEmpty(transaction.TrnAmt) ? "0.00" : transaction.TrnAmt);
			}
		    calculator.Add(ledgerBalance.BalAmt);
			return calculator.GetTotal();
		}
       
		protected override string GetContent(StatementResponse statementResponse)
	    {
            // Without transactions or a ledger amount there is nothing to balance against, so this
            // response contributes no text.
            if (statementResponse == null || statementResponse.BankTranList == null || statementResponse.BankTranList.StmtTrn == null || statementResponse.BankTranList.StmtTrn.Count == 0 || 
                statementResponse.LedgerBal==null ||string.IsNullOrEmpty(statementResponse.LedgerBal.BalAmt))
            {
                return string.Empty;
            }
            var transactionStartBalance = GetStartBalance(statementResponse.BankTranList.StmtTrn,statementResponse.LedgerBal);
            // Stores on each transaction the balance before it is applied. With the example above,
            // the two transactions get 80.00 and 110.00. GetContentWithoutTotalLine reads this
            // value as the :60 opening balance when the transaction starts a new date block.
            foreach (var transaction in statementResponse.BankTranList.StmtTrn)
            {
                transaction.BalanceAmount = transactionStartBalance;
                var value = 0.0M;
                // Empty amounts add zero here, matching the zero used in GetStartBalance.
                if (!string.IsNullOrEmpty(transaction.TrnAmt) && !decimal.TryParse(transaction.TrnAmt, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    throw new FormatException(string.Format("Not possible to parse {0} into decimal number", transaction.TrnAmt));
                }
                transactionStartBalance += value;
            }

			
            var calculator = new TransactionCalculator();
		    var contentBuilder = new StringBuilder();
            // "*" never equals a real date, so the first transaction always opens a block, and the
            // check below writes no closing line before it.
            var currentDate = "*";
            foreach (var transaction in statementResponse.BankTranList.StmtTrn)
			{
                // The DtUser date is preferred over DtPosted. Both need at least eight characters,
                // because only the leading yyyyMMdd part is kept.
                var transactionDate = (string.IsNullOrEmpty(transaction.DtUser) ? transaction.DtPosted : transaction.DtUser);
				transactionDate = transactionDate.Substring(0, 8);
				// A changed date closes the previous block with a :62 line. At this point the
				// calculator holds that block's opening balance plus its amounts. Substring(2)
				// turns yyyyMMdd into yyMMdd.
				if (currentDate != transactionDate && currentDate != "*")
				{
					var currentTotal = calculator.TotalToString();
                    var amountLine1 = Get62Line(Mt940Constants.BALANCE_TYPE, calculator.SignAbbreviation, currentDate.Substring(2), statementResponse.CurDef, currentTotal);
                    contentBuilder.Append(amountLine1);
					contentBuilder.AppendLine();
					contentBuilder.AppendLine();
					// Cleared here, then seeded with the next opening balance inside
					// GetContentWithoutTotalLine.
					calculator.Clear();
				}
                // Receives the previous date rather than the new one, so the helper can see that a
                // new block starts and write its header.
                var transactionContent = GetContentWithoutTotalLine(statementResponse.CurDef, statementResponse.BankAcctFrom, currentDate, transaction, calculator);
                contentBuilder.Append(transactionContent);
				currentDate = transactionDate;
			}
			// Closes the last open block. The early return above guarantees at least one
			// transaction, so currentDate holds a real date here.
			var line = Get62Line(Mt940Constants.BALANCE_TYPE, calculator.SignAbbreviation, currentDate.Substring(2), statementResponse.CurDef, calculator.TotalToString());
			contentBuilder.Append(line);
			contentBuilder.AppendLine();
		    contentBuilder.AppendLine();
		    return contentBuilder.ToString();
		}

	    /// <summary>
	    /// Appends one transaction, preceded by a block header when its date differs from
	    /// currentBchDate. It also adds the amount to the shared calculator, so the caller's :62
	    /// line includes it.
	    /// </summary>
	    private string GetContentWithoutTotalLine(string accountCurrency,BankAccount bankAcctFrom, string currentBchDate, StatementTransaction transaction, TransactionCalculator calculator)
	    {
	        var builder = new StringBuilder();

	        var transactionDate = (string.IsNullOrEmpty(transaction.DtUser) ? transaction.DtPosted : transaction.DtUser);
	        transactionDate = transactionDate.Substring(0, 8);
            if (currentBchDate != transactionDate)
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

                // Clearing and seeding with the stored balance makes the calculator total equal
                // the balance before this transaction, which also sets the :60 sign through
                // SignAbbreviation.
                var utStartBalance = transaction.BalanceAmount;
                calculator.Clear();
                calculator.Add(utStartBalance);
                var amountLine = Get60Line(Mt940Constants.BALANCE_TYPE, calculator.SignAbbreviation, transactionDate.Substring(2), accountCurrency, calculator.TotalToString());
                builder.Append(amountLine);
                builder.AppendLine();
            }

            var transactionAmount = (string.IsNullOrEmpty(transaction.TrnAmt) ? "0.00" : transaction.TrnAmt);
            calculator.Add(transactionAmount);
            var sign = string.Empty;
            // A leading '-' marks a debit and is stripped, so the amount is written unsigned with
            // D. Anything else, including an empty amount written as 0.00, is a credit C. E.g.
            // "-12.50" becomes D with "12,50".
            if (transactionAmount[0] == '-')
	        {
                transactionAmount = transactionAmount.Substring(1);
	            sign = "D";
	        }
            else
	        {
	            sign = "C";
	        }
            transactionAmount = transactionAmount.Replace('.', ',');
            // The first field is DtPosted as yyMMdd and the second is the block date as MMdd. The
            // currency field takes only the third character of CurDef, so CurDef needs at least
            // three characters.
            var line61 = Get61Line(transaction.DtPosted.Substring(2, 6), transactionDate.Substring(4, 4), sign, accountCurrency.Substring(2, 1), transactionAmount, Mt940Constants.BUCHUNGSSCHLUESSEL, Mt940Constants.REFERENCE,string.Empty);
	        builder.Append(line61);
            builder.AppendLine();
            var line86 = Get86Line((transaction.Memo ?? string.Empty));
            builder.Append(line86);
            builder.AppendLine();
            
            // Memo items and detail lines follow the :86 line, each on its own line without a tag.
            if (transaction.UbsMemoList != null && transaction.UbsMemoList.UbsMemoItems != null && transaction.UbsMemoList.UbsMemoItems != null)
            {
                foreach (var ubsMemo in transaction.UbsMemoList.UbsMemoItems)
                {
                    builder.AppendFormat("{0}", ubsMemo.UbsMemo);
                    builder.AppendLine();
                }
            }
	        var info = GetMt940InfoList(transaction.UbsStmtTrnDetailList);
	        if(info != null && info.Count>0)
	        {
	            foreach (var oneLine in info)
	            {
                    builder.AppendFormat("{0}", oneLine);
                    builder.AppendLine();
	            }
	        }

            return builder.ToString();
	    }
       
    }
}
