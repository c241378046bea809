/*
 * Accumulates amounts for the MT94X writers. A signed running total backs the balance lines
 * through Add, Sub, SignAbbreviation and TotalToString. AddUmsatzBetrag4VM keeps separate debit
 * and credit counts and sums for summary lines. String inputs are parsed with the invariant
 * culture and NumberStyles.Any. All text output is the absolute value with two decimals and a
 * comma.
 */
using System;
using System.Globalization;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.MT94X
{
    public class TransactionCalculator
    {
        private const int _DECIMAL_PLACES = 2;

        /// <summary>
        /// _dTotal and _cTotal grow by the unsigned amounts that callers pass to AddUmsatzBetrag4VM
        /// after stripping the sign.
        /// </summary>
        private decimal _total;
        private decimal _dTotal;
        private decimal _cTotal;

        private int _anzahlDUmsaetze;
        private int _anzahlCUmsaetze;

        public TransactionCalculator()
        {
            _total = 0;
            _dTotal = 0;
            _cTotal = 0;
        }

        /// <summary>
        /// Resets the three sums only. The debit and credit counts keep growing for the life of the
        /// instance.
        /// </summary>
        public void Clear()
        {
            _total = 0;
            _dTotal = 0;
            _cTotal = 0;
        }


        /// <summary>
        /// Throws FormatException rather than treating bad input as zero. With the invariant
        /// culture, ',' is a thousands separator, so "12,50" parses as 1250.
        /// </summary>
        public void Add(string input)
        {
            var value = 0.0M;
            if (!decimal.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException(string.Format("Not possible to parse {0} into decimal number",input));
            }
            _total += value;
        }

        public void Add(decimal input)
        {
            _total += input;
        }

        public void Sub(string input)
        {
            var value = 0.0M;
            if (!decimal.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException(string.Format("Not possible to parse {0} into decimal number", input));
            }
            _total -= value;
        }

        public decimal GetTotal()
        {
            return _total;
        }

        /// <summary>
        /// Zero counts as credit: a total of 0 gives "C".
        /// </summary>
        public string SignAbbreviation
        {  
            get
            {
                return _total < 0 ? "D" : "C";
            }
        }

        /// <summary>
        /// Drops the sign, which is reported separately through SignAbbreviation. E.g. -1234.5
        /// gives "1234,50" with "D". F2 rounds to two decimals and writes no group separators.
        /// </summary>
        public string TotalToString()
        {
            var formatString = "{0:F" + _DECIMAL_PLACES + "}";
            var amount = Math.Abs(_total);
            return string.Format(formatString, amount).Replace('.', ',');
        }

        /// <summary>
        /// Formats any given amount the same way as TotalToString, without touching instance state.
        /// </summary>
        public static string GetStringRepresentation(decimal amount)
        {
            var formatString = "{0:F" + _DECIMAL_PLACES + "}";
            var value = Math.Abs(amount);
            return string.Format(formatString, value).Replace('.', ',');
        }

        public string DebitTotalToString()
        {
            var formatString = "{0:F" + _DECIMAL_PLACES + "}";
            var amount = Math.Abs(_dTotal);
            return string.Format(formatString, amount).Replace('.', ',');
        }

        public string CreditTotalToString()
        {
            var formatString = "{0:F" + _DECIMAL_PLACES + "}";
            var amount = Math.Abs(_cTotal);
            return string.Format(formatString, amount).Replace('.', ',');
        }

        public int AnzahlDUmsaetze
        {
            get { return _anzahlDUmsaetze; }
        }

        public int AnzahlCUmsaetze
        {
            get { return _anzahlCUmsaetze; }
        }

        /// <summary>
        /// Any sign other than 'D' is counted as a credit. The input is expected unsigned; a
        /// negative value would lower the matching sum.
        /// </summary>
        public void AddUmsatzBetrag4VM(char sign, string input)
        {
            var value = 0.0M;
            if (!decimal.TryParse(input, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException(string.Format("Not possible to parse {0} into decimal number", input));
            }
            if (sign == 'D')
            {
                _anzahlDUmsaetze++;
                _dTotal += value;
            }
            else
            {
                _anzahlCUmsaetze++;
                _cTotal += value;
            }

        }
    }

}
