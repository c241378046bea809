/*
 * Turns the dialog received after confirming the contract number and PIN into a Result. The
 * constructor wraps non-empty text in a PseudoDialogBase. GetResult first returns any result
 * assigned through the write-only Result property. Otherwise it requires a dialog with markup, a
 * name and a target, then maps the name to a code. ZticSaveAppidAndContractNr is Ok,
 * ZticAuthGetContractNrDialog is InvalidAuthorisation, ZticAuthShowDisclaimer gets -6 and any
 * other name gets 9. Nothing is cached, so each call without an assigned result parses the dialog
 * again.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey.Results
{
    public class ConfirmContractAndPinResult
    {
        private PseudoDialogBase _dialog;
        private Result _result;

        /// <summary>
        /// Once this is set to a non-null value, GetResult returns it unchanged and skips all
        /// parsing of the dialog.
        /// </summary>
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

        /// <summary>
        /// Null or empty text leaves _dialog null, which GetResult reports as an Exception result
        /// rather than throwing.
        /// </summary>
        public ConfirmContractAndPinResult(string dialog)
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

            // A target is required for every dialog name, including the success one.
            if (string.IsNullOrEmpty(_dialog.GetTarget()))
            {
                result.ResultCode = (int)ResultCodes.ResultCode.BadUsage;
                result.ResultDescription = "Invalid Response. Cannot find 'target=' to get the target URL.";
                return result;
            }

            switch (dialogname)
            {
                case "ZticAuthShowDisclaimer":
                    // An error code and message from the dialog take precedence over the fixed
                    // resource text.
                    var errorInfo1 = _dialog.GetError();
                    result.ResultCode = -6;
                    result.ResultDescription = (errorInfo1 != null)
                        ? string.Format("Code = \"{0}\" Message = \"{1}\"", errorInfo1.Code, errorInfo1.Message)
                        : StringResource.UBS_ZticAuthShowDisclaimer;
                    break;
                case "ZticSaveAppidAndContractNr":
                    result.ResultCode = (int)ResultCodes.ResultCode.Ok;
                    result.ResultDescription = string.Empty;
                    break;
                case "ZticAuthGetContractNrDialog":
                    var errorInfo2 = _dialog.GetError();
                    result.ResultCode = (int)ResultCodes.ResultCode.InvalidAuthorisation;
                    result.ResultDescription = (errorInfo2 != null) ? 
                        string.Format("Code = \"{0}\" Message = \"{1}\"", errorInfo2.Code, errorInfo2.Message) : 
                        StringResource.UBS_InvalidAuthorization;
                    break;
                default:
                    // This is a literal code, as in the default branch of the other result
                    // classes; the dialog name goes into the description.
                    result.ResultCode = 9;
                    result.ResultDescription = string.Format("AccessKeyLoginPhase3:Unexpected page received. ({0})", dialogname);
                    break;
            }

            return result;
        }
    }
}
