/*
 * Interprets the dialog received after a firmware update as a Result. A result set through the
 * write-only Result property is returned first. Otherwise a missing dialog or empty markup gives
 * an Exception result, and a dialog without a name gives BadUsage. ZticFWUpdateOk maps to
 * FirmwareUpdated, with a description asking for a new login. ZticFWUpdateFailed maps to
 * FirmwareUpdateFailed, and any other name gets code 9.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey.Results
{
    public class FirmwareUpdateResult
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

        public FirmwareUpdateResult(string dialog)
        {
            if (!string.IsNullOrEmpty(dialog))
            {
                // Null or empty text leaves _dialog null, so GetResult reports an Exception
                // result.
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
                result.ResultDescription = "PseudoDialog, for FirmwareUpdate, is NULL!";
                return result;
            }

            var dialogname = _dialog.GetDialogName();
            if (string.IsNullOrEmpty(dialogname))
            {
                result.ResultCode = (int)ResultCodes.ResultCode.BadUsage;
                result.ResultDescription = "Invalid Response. Cannot find 'name=' to get the next dialogname.";
                return result;
            }

            // Unlike the other result classes, no target is checked here; the name alone decides
            // the outcome.
            switch (dialogname)
            {
                case "ZticFWUpdateOk":
                    result.ResultCode = (int)ResultCodes.ResultCode.FirmwareUpdated;
                    result.ResultDescription = "Firmware update succesful. Repeat the login.";
                    break;
                case "ZticFWUpdateFailed":
                    result.ResultCode = (int)ResultCodes.ResultCode.FirmwareUpdateFailed;
                    result.ResultDescription = "Firmware update failed.";
                    break;
                default:
                    result.ResultCode = 9;
                    // The unexpected name is included in the description so the code 9 result can
                    // be traced.
                    result.ResultDescription = string.Format("Firmwareupdate:Unexpected pseudoDialog found: ({0})", dialogname);
                    break;
            }

            return result;
        }
    }
}
