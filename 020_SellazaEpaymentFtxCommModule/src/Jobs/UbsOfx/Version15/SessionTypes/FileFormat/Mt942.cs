/*
 * Builds MT942-style interim report text from one statement response and keeps only transactions
 * dated today or later. GetContent passes every transaction to GetContentWithoutTotalLine and
 * remembers the previous DTUSER. That method writes a header block whenever DTUSER changes, then
 * the :61, :86 and detail lines, and drops past-dated transactions entirely. The shared Calculator
 * collects both a running total and separate debit and credit counts and totals. The two :90
 * summary lines at the end are built from those counts and totals. The :13D line and the date
 * check read the local clock, so the same input can give different text on different days.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes.FileFormat
{
    public class Mt942 : Mt94XBase
    {
        public override string GetContent(STMTRS statementResponse)
        {
            if (statementResponse == null || statementResponse.BANKTRANLIST == null || statementResponse.BANKTRANLIST.Count == 0)
            {
                return string.Empty;
            }

            var stringBuilder = new StringBuilder();
            var currentBchDate = "*";
            var accountCurrency = GetAccountCurrency(statementResponse);
            var calculator = new Calculator(GetDecimalPlacesOfAccountCurrency(statementResponse));
            foreach (var bankTran in statementResponse.BANKTRANLIST)
            {
                var currentContent = GetContentWithoutTotalLine(accountCurrency, statementResponse.BANKACCTFROM, currentBchDate, bankTran, calculator);

                stringBuilder.Append(currentContent);

                // Grouping here follows DTUSER rather than the value date, and it is updated even
                // for transactions skipped as past-dated.
                currentBchDate = bankTran.DTUSER;
            }

            // The debit :90 line is written before the credit one, both from the counts and totals
            // gathered by AddUmsatzBetrag4VM. They are written even when every transaction was
            // skipped, and the text then holds only these two lines.
            var vb = calculator.GetFormattedDTotal(',', accountCurrency);
            var tabelle62 = this.Get90Line('D', calculator.AnzahlDUmsaetze, accountCurrency, vb);
            stringBuilder.Append(tabelle62);
            stringBuilder.AppendLine();

            var tabelle62_1 = this.Get90Line('C', calculator.AnzahlCUmsaetze, accountCurrency, calculator.GetFormattedCTotal(',', accountCurrency));
            stringBuilder.Append(tabelle62_1);
            stringBuilder.AppendLine();

            return stringBuilder.ToString();
        }

        private string GetContentWithoutTotalLine(string accountCurrency, BANKACCTFROM bankInfo, string currentBchDate, STMTTRN bankTran, Calculator calculator)
        {
            var stringBuilder = new StringBuilder();
            // Now is formatted and parsed back to drop the time of day, so the comparison is by
            // date only and a transaction dated today counts as valid.
            var currentDateTimeString = DateTime.Now.ToString("yyyyMMdd");//format: yyyyMMdd
            // ParseExact throws FormatException unless DTUSER, or DTPOSTED when DTUSER is empty,
            // is exactly yyyyMMdd with nothing after it.
            var bankTranDate = DateTime.ParseExact(string.IsNullOrEmpty(bankTran.DTUSER) ? bankTran.DTPOSTED : bankTran.DTUSER, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            var nowDate = DateTime.ParseExact(currentDateTimeString, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            // Every transaction is checked; the header is written only for the first of each date.
            var isValidDate = (bankTranDate >= nowDate);
            if (currentBchDate != bankTran.DTUSER)
            {
                //current date allows only current and future date(s).
                if (isValidDate)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine();

                    stringBuilder.Append(Get20Line(string.IsNullOrEmpty(bankTran.FITID) ? "FTXSTARTUMS" : bankTran.FITID));//Some banks don’t accept null in this field.
                    stringBuilder.AppendLine();

                    stringBuilder.Append(Get25Line(string.IsNullOrEmpty(bankInfo.BANKID) ? "230" : bankInfo.BANKID, (bankInfo.ACCTID ?? string.Empty)));//Some banks don’t accept null in this field.
                    stringBuilder.AppendLine();

                    var mt940_auftragsnr = GetAuftragsNummer(string.IsNullOrEmpty(bankTran.DTUSER) ? bankTran.DTPOSTED : bankTran.DTUSER);
                    stringBuilder.Append(Get28Line(mt940_auftragsnr));
                    stringBuilder.AppendLine();

                    stringBuilder.AppendLine(":34F:CHFD0,00");
                    // Uses the current local time in yyMMddHHmm form followed by a fixed +0100,
                    // whatever the machine's zone is.
                    stringBuilder.AppendFormat(":13D:{0}+0100", DateTime.Now.ToString("yyMMddHHmm"));//150114 18 YYMMDD 1: 9 12: 1: 1 4: +/-
                    stringBuilder.AppendLine();
                }
            }

            // Past-dated transactions stop here: none of their lines are written, and their
            // amounts never reach the calculator or the :90 counts.
            if (!isValidDate)
            {
                return stringBuilder.ToString();
            }

            var trnamt = string.IsNullOrEmpty(bankTran.TRNAMT) ? "0.00" : bankTran.TRNAMT;
            calculator.Add(trnamt);
            Char kreditSoll;
            if (!string.IsNullOrEmpty(trnamt) && trnamt[0] == '-')
            {
                trnamt = trnamt.Substring(1);
                kreditSoll = 'D';

            }
            else
            {
                kreditSoll = 'C';
            }
            trnamt = trnamt.Replace('.', ',');// Format is: “1234567890,12”

            //========================================================
            var line61 = Get61Line(bankTran.DTPOSTED.Substring(2, 6),//150424 1: 5 YYMMDD 
                                                GetValueDate(bankTran).Substring(4, 4),//0424 
                                                kreditSoll.ToString(),//D 
                                                accountCurrency.Substring(2, 1),
                                                trnamt,//573,38
                                                Mt940Constants.BUCHUNGSSCHLUESSEL,//NTRF 
                                                Mt940Constants.REFERENCE,//NONREF 
                                                bankTran.FITID ?? string.Empty)//2407007511395-137 
                 ;

            stringBuilder.Append(line61);
            stringBuilder.AppendLine();

            // Gets the sign as a separate character and the amount without its minus, already
            // converted to comma decimals.
            calculator.AddUmsatzBetrag4VM(kreditSoll, trnamt);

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

        /// <summary>
        /// Appends a fixed /1, so order number 12345 gives :28C:12345/1.
        /// </summary>
        protected override string Get28Line(string mt940_auftragsnr)
        {
            return string.Format(":28C:{0}/1", mt940_auftragsnr);
        }

        /// <summary>
        /// Joins the parts with no separators: sign C, count 3, currency CHF and total 150,00 give
        /// :90C:3CHF150,00.
        /// </summary>
        private string Get90Line(Char sign, Int64 anzahlCUmsaetze, string currency, string total)
        {
            return string.Format(":90{0}:{1}{2}{3}",
                                                            sign,
                                                            anzahlCUmsaetze,
                                                            currency,
                                                            total);
        }
    }
}
