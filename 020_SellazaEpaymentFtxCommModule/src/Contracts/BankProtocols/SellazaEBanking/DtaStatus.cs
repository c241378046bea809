/*
 * Holds five payment counters, stored as the DtaStatus of an upload response, and turns them into
 * text for logs.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    public class DtaStatus
    {
        public int DtaPaymentsCount { get; set; }

        public int DtaValidPaymentsCount { get; set; }

        public int DtaSignMTanPaymentsCount { get; set; }

        public int DtaErrorPaymentsCount { get; set; }

        public int DtaInvalidPaymentsCount { get; set; }

        /// <summary>
        /// Prints the total, error, invalid and SignMTan counts, in that order, each quoted after
        /// its name. For example, 10, 2, 1 and 3 give DtaPaymentsCount = "10" first and
        /// DtaSignMTanPaymentsCount = "3" last.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DtaPaymentsCount = \"{0}\" DtaErrorPaymentsCount = \"{1}\" DtaInvalidPaymentsCount = \"{2}\" DtaSignMTanPaymentsCount = \"{3}\"",
                DtaPaymentsCount, DtaErrorPaymentsCount, DtaInvalidPaymentsCount, DtaSignMTanPaymentsCount);
        }
    }
}
