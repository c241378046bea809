/*
 * One payment entry of the Finnova UploadResponse error list, with every field held as a string;
 * UploadResponse.ToString prints each entry through ToString.
 */
using System.Text;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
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
        /// Builds the text from the non-empty fields only, in a fixed order that differs from
        /// declaration order: account, amount, beneficiary, currency, error key, execute date,
        /// external reference, then payment type.
        /// </summary>
        public override string ToString()
        {
            var info = new StringBuilder();
            // Null and empty values are both skipped, so an entry with no fields set prints as an
            // empty string.
            if (!string.IsNullOrEmpty(PaymAccountNo))
            {
                info.AppendFormat("PaymAccountNo = \"{0}\" ", PaymAccountNo);
            }
            if (!string.IsNullOrEmpty(PaymAmount))
            {
                info.AppendFormat("PaymAmount = \"{0}\" ", PaymAmount);
            }
            if (!string.IsNullOrEmpty(PaymBeneficiary1))
            {
                info.AppendFormat("PaymBeneficiary1 = \"{0}\" ", PaymBeneficiary1);
            }
            if (!string.IsNullOrEmpty(PaymCurrMnemonic))
            {
                info.AppendFormat("PaymCurrMnemonic = \"{0}\" ", PaymCurrMnemonic);
            }
            if (!string.IsNullOrEmpty(PaymErrorKeyCd))
            {
                info.AppendFormat("PaymErrorKeyCd = \"{0}\" ", PaymErrorKeyCd);
            }
            if (!string.IsNullOrEmpty(PaymExecuteAt))
            {
                info.AppendFormat("PaymExecuteAt = \"{0}\" ", PaymExecuteAt);
            }
            if (!string.IsNullOrEmpty(PaymExtlRefNr))
            {
                info.AppendFormat("PaymExtlRefNr = \"{0}\" ", PaymExtlRefNr);
            }
            // Each earlier pair ends with a space and the payment type, coming last, does not;
            // with PaymAmount "10" and PaymPaymentTypeCd "X" the text is PaymAmount = "10"
            // PaymPaymentTypeCd = "X", while without the payment type it ends in a space.
            if (!string.IsNullOrEmpty(PaymPaymentTypeCd))
            {
                info.AppendFormat("PaymPaymentTypeCd = \"{0}\"", PaymPaymentTypeCd);
            }
            return info.ToString();
        }
    }
}
