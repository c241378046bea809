/*
 * Sums money amounts as long counts of minor units. Amount strings become longs by deleting dots
 * and commas, so with 2 decimal places "12.50" counts as 1250. Add and Sub change one running
 * total, while AddUmsatzBetrag4VM keeps a separate sum and count for each sign. The formatting
 * methods turn a sum back into digits around the chosen separator.
 */
using System;
using System.Globalization;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes
{
	public class Calculator
	{
		private long _total;

		private int _decimalPlaces;

		/// <summary>
		/// 10 to the power of the decimal places, e.g. 100 for 2; splits a sum into its parts
		/// before and after the separator.
		/// </summary>
		private readonly int _divisor;

		private long _dTotal;
		private long _cTotal;

		private long _anzahlDUmsaetze;
		private long _anzahlCUmsaetze;

		public Calculator(int decimalPlaces)
		{
			_decimalPlaces = decimalPlaces;
			_divisor = (int)Math.Pow(10, _decimalPlaces);
			_total = 0;

			_dTotal = 0;
			_cTotal = 0;
		}

		public long AnzahlDUmsaetze
		{
			get
			{
				return _anzahlDUmsaetze;
			}
		}

		public long AnzahlCUmsaetze
		{
			get
			{
				return _anzahlCUmsaetze;
			}
		}

		/// <summary>
		/// Clears the three sums but leaves both counts.
		/// </summary>
		public void Reset()
		{
			_total = 0;
			_dTotal = 0;
			_cTotal = 0;
		}

		public void Add(string input)
		{
			long? longResult = CustomParse(input);
			if (!longResult.HasValue)
			{
				// should not happen, we expect the format to be valid here
				throw new FormatException("Invalid amount!");
			}
			_total += longResult.Value;
		}

		public void Sub(string input)
		{
			long? longResult = CustomParse(input);
			if (!longResult.HasValue)
			{
				// should not happen, we expect the format to be valid here
				throw new FormatException("Cannot parse into double!");
			}
			_total -= longResult.Value;
		}

		/// <summary>
		/// A sign of 'D' goes to the D sum and count; any other character goes to the C sum and
		/// count.
		/// </summary>
		public void AddUmsatzBetrag4VM(char sign, string input)
		{
			long? longResult = CustomParse(input);
			if (!longResult.HasValue)
			{
				throw new FormatException("Cannot parse into double!");
			}

			if (sign == 'D')
			{
				_anzahlDUmsaetze++;
				_dTotal += longResult.Value;
			}
			else
			{
				_anzahlCUmsaetze++;
				_cTotal += longResult.Value;
			}
		}

		public long GetTotal()
		{
			return _total;
		}

		public string GetFormattedTotal(char decimalSeparator)
		{
			return GetFormattedDecimalValue(decimalSeparator, _total);
		}

		/// <summary>
		/// The absolute value is used, so the sign is dropped: -1250 with 2 places and '.' gives
		/// 12.50, and the fraction is zero-padded, so 1205 gives 12.05.
		/// </summary>
		private string GetFormattedDecimalValue(char decimalSeparator, long totalValue)
		{
			long absTotal = Math.Abs(totalValue);
			long valueBeforeDecimalSeparator = absTotal / _divisor;
			long valueAfterDecimalSeparator = absTotal % _divisor;

			string format = string.Format("D{0}", _decimalPlaces);
			string valueAfterPointStr = valueAfterDecimalSeparator.ToString(format);

			return string.Format("{0}{1}{2}", valueBeforeDecimalSeparator,
				decimalSeparator, valueAfterPointStr);
		}

		public string GetFormattedCTotal(char decimalSeparator, string iso)
		{
			return GetFormattedDecimalValue(decimalSeparator, _cTotal);
		}

		public string GetFormattedDTotal(char decimalSeparator, string iso)
		{
			return GetFormattedDecimalValue(decimalSeparator, _dTotal);
		}
		
		/// <summary>
		/// Both separators are stripped wherever they are, so inputs need exactly the configured
		/// decimals: with 2 places "12.5" gives 125, read as 1.25. Returns null when the rest is
		/// not a number.
		/// </summary>
		private long? CustomParse(string incomingValue) 	// Removes dot or comma used as decimal separator
		{
			long valueLong;
			if (!long.TryParse(incomingValue.Replace(",", "").Replace(".", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out valueLong))
			{
				// parse of decimal number failed
				return null;
			}
			return valueLong;
		}
	}
}
