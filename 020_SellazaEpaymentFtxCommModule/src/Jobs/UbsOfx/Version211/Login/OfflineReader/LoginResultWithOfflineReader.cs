/*
 * Holds the outcome of a login step: a fresh Result, an optional BankResponse error, and a
 * PseudoDialogWithOfflineReader wrapped around the dialog text, which stays null when that text is
 * null or empty.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.OfflineReader
{
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

    public class LoginResultWithOfflineReader
    {
        private PseudoDialogWithOfflineReader _dialog;

        public LoginResultWithOfflineReader(string dialog)
        {
            Result = new Result();
            if (!string.IsNullOrEmpty(dialog))
            {
                _dialog = new PseudoDialogWithOfflineReader(dialog);
            }
        }

        public Result Result { get; set; }

        public BankResponse Error { get; set; }

        public PseudoDialogWithOfflineReader Dialog
        {
            get { return _dialog; }
        }
    }
}
