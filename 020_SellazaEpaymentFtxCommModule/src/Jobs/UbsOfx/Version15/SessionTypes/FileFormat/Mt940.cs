/*
 * Turns one account statement response into MT940-style text, with the transactions grouped by
 * value date. Each group opens with :20, :25 and :28 header lines and a :60 opening balance, then
 * lists each transaction as a :61 line followed by :86 and detail lines, and closes with a :62
 * balance. GetContent tracks the previous transaction's value date and decides where one group
 * ends and the next begins. GetContentWithoutTotalLine writes each transaction, and the group
 * header when a new date starts. One Calculator is shared across the whole loop and carries the
 * running balance that both the :60 and :62 lines read. A group only stays together when
 * transactions with the same value date arrive next to each other.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using System;
using System.Linq;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes.FileFormat
{
    public class Mt940 : Mt94XBase
    {
        public override string GetContent(STMTRS statementResponse)
        {
            if (statementResponse == null || statementResponse.BANKTRANLIST == null || statementResponse.BANKTRANLIST.Count == 0)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            // The "*" sentinel never equals a real value date, so the first transaction always
            // opens a group and no :62 line is written before it.
            var currentBchDate = "*";
            var accountCurrency = GetAccountCurrency(statementResponse);
            var calculator = new Calculator(GetDecimalPlacesOfAccountCurrency(statementResponse));
            foreach (var bankTran in statementResponse.BANKTRANLIST)
            {
                // A changed value date closes the previous group from the running total first;
                // this must happen before GetContentWithoutTotalLine runs, because that call
                // resets the calculator for the new group.
                if (currentBchDate != GetValueDate(bankTran) && currentBchDate != "*")
                {
                    var total = calculator.GetFormattedTotal(',');
                    // Substring(2) drops the first two characters, turning a yyyyMMdd value date
                    // into yyMMdd. Only a positive total is marked C, so a total of exactly zero
                    // is marked D.
                    var total62 = Get62Line(Mt940Constants.BALANCE_TYPE, calculator.GetTotal() > 0 ? "C" : "D", currentBchDate.Substring(2), accountCurrency, total);

                    stringBuilder.Append(total62);
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine();
                }

                var currentContent = GetContentWithoutTotalLine(accountCurrency, statementResponse.BANKACCTFROM, currentBchDate, bankTran, calculator);

                stringBuilder.Append(currentContent);

                currentBchDate = GetValueDate(bankTran);
            }

            // Closes the last group; the list is non-empty, so the loop ran and currentBchDate
            // holds a real value date here.
            var total62Line = Get62Line(Mt940Constants.BALANCE_TYPE, calculator.GetTotal() > 0 ? "C" : "D", currentBchDate.Substring(2), accountCurrency, calculator.GetFormattedTotal(','));//Last line.

            stringBuilder.Append(total62Line);
            stringBuilder.AppendLine();
            stringBuilder.AppendLine();

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Appends one transaction as a :61 line plus :86 and detail lines, preceded by a group
        /// header when its value date differs from currentBchDate; it changes the caller's
        /// calculator.
        /// </summary>
        private string GetContentWithoutTotalLine(string accountCurrency, BANKACCTFROM bankInfo, string currentBchDate, STMTTRN bankTran, Calculator calculator)
        {
            var stringBuilder = new StringBuilder();

            if (currentBchDate != GetValueDate(bankTran))
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine();

                stringBuilder.Append(Get20Line(string.IsNullOrEmpty(bankTran.FITID) ? "FTXSTARTUMS" : bankTran.FITID));//Some banks don’t accept null in this field.
                stringBuilder.AppendLine();
                stringBuilder.Append(Get25Line(string.IsNullOrEmpty(bankInfo.BANKID) ? "230" : bankInfo.BANKID, (bankInfo.ACCTID ?? string.Empty)));//Some banks don’t accept null in this field.
                stringBuilder.AppendLine();

                // The order number comes from DTUSER, or from DTPOSTED when DTUSER is empty.
                var mt940_auftragsnr = GetAuftragsNummer(string.IsNullOrEmpty(bankTran.DTUSER) ? bankTran.DTPOSTED : bankTran.DTUSER);
                stringBuilder.Append(Get28Line(mt940_auftragsnr));
                stringBuilder.AppendLine();

                // Resetting, adding BALAMT and subtracting TRNAMT gives the balance before this
                // first transaction for the :60 line; the amount is added again below, so the
                // total ends the group at the running balance.
                calculator.Reset();
                calculator.Add(bankTran.BALAMT);
                calculator.Sub(bankTran.TRNAMT);

                var total60 = Get60Line(Mt940Constants.BALANCE_TYPE, calculator.GetTotal() > 0 ? "C" : "D", GetValueDate(bankTran).Substring(2), accountCurrency, calculator.GetFormattedTotal(','));

                stringBuilder.Append(total60);
                stringBuilder.AppendLine();
            }

            // An empty amount counts as zero; the signed amount goes into the running total before
            // the sign is removed.
            var trnamt = string.IsNullOrEmpty(bankTran.TRNAMT) ? "0.00" : bankTran.TRNAMT;
            calculator.Add(trnamt);
            string kreditSoll;
            // A leading minus marks a debit and is removed, because the :61 line carries the sign
            // as D or C; anything else, 0.00 included, is a credit.
            if (!string.IsNullOrEmpty(trnamt) && trnamt[0] == '-')
            {
                trnamt = trnamt.Substring(1);
                kreditSoll = "D";

            }
            else
            {
                kreditSoll = "C";
            }
            trnamt = trnamt.Replace('.', ',');// Format is: “1234567890,12”

            //========================================================
            var line61 = Get61Line(bankTran.DTPOSTED.Substring(2, 6),//150424 1: 5 YYMMDD 
                                                GetValueDate(bankTran).Substring(4, 4),//0424 
                                                kreditSoll,//D 
                                                accountCurrency.Substring(2, 1),
                                                trnamt,//573,38
                                                Mt940Constants.BUCHUNGSSCHLUESSEL,//NTRF 
                                                Mt940Constants.REFERENCE,//NONREF 
                                                bankTran.FITID ?? string.Empty)//2407007511395-137 
                 ;

            stringBuilder.Append(line61);
            stringBuilder.AppendLine();


            // When NAME is empty the memo takes its place on the :86 line and is cleared, so
            // GetMt940InfoList does not repeat it.
            var fieldMemo = GetFieldMemo(bankTran);
            var username = bankTran.NAME;
            if (string.IsNullOrEmpty(bankTran.NAME))
            {
                username = fieldMemo;
                fieldMemo = string.Empty;
            }
            var line86 = Get86Line(username);
            stringBuilder.Append(line86);
            stringBuilder.AppendLine();

            var infoStringList = GetMt940InfoList(bankTran.UBS_DETAILITEMLIST, fieldMemo);

            if (infoStringList != null && infoStringList.Count > 0)
            {
                foreach (var item in infoStringList)
                {
                    stringBuilder.AppendFormat("{0}", item);
                    stringBuilder.AppendLine();
                }
            }

            return stringBuilder.ToString();
        }
    }
}
