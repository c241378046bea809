/*
 * Describes one erroneous payment, with every field, amount and date included, kept as text, and
 * renders it as a short log fragment. UploadResponse keeps these in ErrPaymList and prints each
 * one through this ToString.
 */
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    public class ErrPaym
    {
        public string PaymPaymentTypeCd { get; set; }
        public string PaymCurrMnemonic { get; set; }
        public string PaymBeneficiary1 { get; set; }
        public string PaymAmount { get; set; }
        public string PaymExecuteAt { get; set; }
        public string PaymAccountNo { get; set; }
        public string PaymErrorKeyCd { get; set; }
        public string PaymExtlRefNr { get; set; }

        /// <summary>
        /// Each field is printed only when it is neither null nor empty, as name = "value". The
        /// order is alphabetical by name, not the declaration order. When every field is empty, the
        /// result is an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();
            if (!string.IsNullOrEmpty(PaymAccountNo))
            {
                strBld.AppendFormat("PaymAccountNo = \"{0}\" ", PaymAccountNo);
            }
            if (!string.IsNullOrEmpty(PaymAmount))
            {
                strBld.AppendFormat("PaymAmount = \"{0}\" ", PaymAmount);
            }
            if (!string.IsNullOrEmpty(PaymBeneficiary1))
            {
                strBld.AppendFormat("PaymBeneficiary1 = \"{0}\" ", PaymBeneficiary1);
            }
            if (!string.IsNullOrEmpty(PaymCurrMnemonic))
            {
                strBld.AppendFormat("PaymCurrMnemonic = \"{0}\" ", PaymCurrMnemonic);
            }
            if (!string.IsNullOrEmpty(PaymErrorKeyCd))
            {
                strBld.AppendFormat("PaymErrorKeyCd = \"{0}\" ", PaymErrorKeyCd);
            }
            if (!string.IsNullOrEmpty(PaymExecuteAt))
            {
                strBld.AppendFormat("PaymExecuteAt = \"{0}\" ", PaymExecuteAt);
            }
            if (!string.IsNullOrEmpty(PaymExtlRefNr))
            {
                strBld.AppendFormat("PaymExtlRefNr = \"{0}\" ", PaymExtlRefNr);
            }
            // Only this last field has no trailing space, so the text ends in a space whenever
            // PaymPaymentTypeCd is empty. For example, PaymAccountNo "123" and PaymAmount "5"
            // alone give PaymAccountNo = "123" PaymAmount = "5" followed by a space.
            if (!string.IsNullOrEmpty(PaymPaymentTypeCd))
            {
                strBld.AppendFormat("PaymPaymentTypeCd = \"{0}\"", PaymPaymentTypeCd);
            }
            return strBld.ToString();
        }
    }
}
