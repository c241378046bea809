/*
 * Payment counts of a DTA file, split into total, valid, mTAN-sign, error and invalid.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class DtaStatus
    {
        public int DtaPaymentsCount { get; set; }
        public int DtaValidPaymentsCount { get; set; }
        public int DtaSignMTanPaymentsCount { get; set; }
        public int DtaErrorPaymentsCount { get; set; }
        public int DtaInvalidPaymentsCount { get; set; }

        /// <summary>
        /// ToString prints four counts in the order total, error, invalid, mTAN-sign;
        /// DtaValidPaymentsCount is left out, so a change to the valid count never shows in this
        /// text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DtaPaymentsCount = \"{0}\" DtaErrorPaymentsCount = \"{1}\" DtaInvalidPaymentsCount = \"{2}\" DtaSignMTanPaymentsCount = \"{3}\"", DtaPaymentsCount, DtaErrorPaymentsCount, DtaInvalidPaymentsCount, DtaSignMTanPaymentsCount);
        }
    }
}
