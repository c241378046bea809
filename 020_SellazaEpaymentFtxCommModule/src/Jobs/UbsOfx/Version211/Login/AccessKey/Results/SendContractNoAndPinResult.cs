/*
 * Interprets the dialog received after sending the contract number and PIN as a Result. The
 * constructor wraps non-empty text in a PseudoDialogBase. GetResult returns any result set through
 * the write-only Result property. Otherwise it requires markup, a dialog name and a target, in
 * that order, each failure giving its own code. ZticAuthSignDialog counts as success,
 * ZticAuthGetContractNrDialog as invalid authorisation and ZticCardLocked as AccessLocked. Any
 * other name gets code 9 with the name in the description.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey.Results
{
    public class SendContractNoAndPinResult
    {
        private PseudoDialogBase _dialog;
        private Result _result;

        public Result Result
        {
            set
            {
                _result = value;
            }
        }

        public PseudoDialogBase Dialog
        {
            get
            {
                return _dialog;
            }
        }

        public SendContractNoAndPinResult(string dialog)
        {
            if (!string.IsNullOrEmpty(dialog))
            {
                _dialog = new PseudoDialogBase(dialog);
            }
        }

        public Result GetResult()
        {
            if (_result != null)
            {
                return _result;
            }

            var result = new Result();
          
            if (_dialog == null || string.IsNullOrEmpty(_dialog.GuiXml))
            {
                result.ResultCode = (int)ResultCodes.ResultCode.Exception;
                result.ResultDescription = "PseudoDialog is NULL!";
                return result;
            }

            var dialogname = _dialog.GetDialogName();
            if (string.IsNullOrEmpty(dialogname))
            {
                result.ResultCode = (int)ResultCodes.ResultCode.BadUsage;
                result.ResultDescription = "Invalid Response. Cannot find 'name=' to get the next dialogname.";
                return result;
            }

            // The target is checked before the name is matched, so even ZticAuthSignDialog fails
            // as BadUsage without one.
            if (string.IsNullOrEmpty(_dialog.GetTarget()))
            {
                result.ResultCode = (int)ResultCodes.ResultCode.BadUsage;
                result.ResultDescription = "Invalid Response. Cannot find 'target=' to get the target URL.";
                return result;
            }

            switch (dialogname)
            {
                case "ZticCardLocked":
                    result.ResultCode = (int)ResultCodes.ResultCode.AccessLocked;
                    var errorInfo1 = _dialog.GetError();
                    result.ResultDescription = (errorInfo1 != null) ? 
                        string.Format("Code = \"{0}\" Message = \"{1}\"", errorInfo1.Code, errorInfo1.Message) : 
                        StringResource.UBS_InvalidAuthorization;
                    result.ResultDescription = "Card locked. You cannot continue!";
                    break;
                // Getting the contract-number dialog again after sending credentials is reported
                // as invalid authorisation. The dialog's own error is used when present, otherwise
                // a fixed text.
                case "ZticAuthGetContractNrDialog":
                    var errorInfo2 = _dialog.GetError();
                    result.ResultCode = (int)ResultCodes.ResultCode.InvalidAuthorisation;
                    result.ResultDescription = (errorInfo2 != null) ? 
                        string.Format("Code = \"{0}\" Message = \"{1}\"", errorInfo2.Code, errorInfo2.Message) :
                        "Invalid PIN. (No error message found.)";
                    break;
                // Only the sign dialog counts as success for this step.
                case "ZticAuthSignDialog":
                    result.ResultCode = (int)ResultCodes.ResultCode.Ok;
                    result.ResultDescription = string.Empty;
                    break;
                default:
                    result.ResultCode = 9;
                    result.ResultDescription = string.Format("AccessKeyLoginPhase2:Unexpected page received. ({0})", dialogname);
                    break;
            }

            return result;
        }
    }
}
