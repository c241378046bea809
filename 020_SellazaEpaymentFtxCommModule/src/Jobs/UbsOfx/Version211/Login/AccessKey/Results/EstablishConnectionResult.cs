/*
 * Interprets the first dialog of the login as a Result, with the same structure as the other
 * result classes. A result set through the write-only Result property wins. Otherwise the dialog
 * must have markup and a name, and, except for ZticFWUpdate, a target. ZticAuthGetContractNrDialog
 * means success. ZticCardLocked, ZticInitialPinChange and ZticFWUpdate each map to their own
 * result code. ZticNoCard and unknown names both get code 9 with different descriptions.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey.Results
{
    public class EstablishConnectionResult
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

        public EstablishConnectionResult(string dialog)
        {
            if (!string.IsNullOrEmpty(dialog))
            {
                // _dialog stays null for null or empty input, and GetResult then reports an
                // Exception result.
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
            // ZticFWUpdate is the only name allowed without a target. For example, ZticFWUpdate
            // with no target yields FirmwareUpdateRequired, while ZticCardLocked with no target
            // yields BadUsage.
            var target = _dialog.GetTarget();
            if (string.IsNullOrEmpty(target) && dialogname != "ZticFWUpdate")
            {
                result.ResultCode = (int)ResultCodes.ResultCode.BadUsage;
                result.ResultDescription = "Invalid Response. Cannot find 'target=' to get the target URL.";
                return result;
            }

            switch (dialogname)
            {
                case "ZticCardLocked":
                    result.ResultCode = (int)ResultCodes.ResultCode.AccessLocked;
                    result.ResultDescription = "Card locked. You cannot continue!";
                    break;
                case "ZticInitialPinChange":
                    result.ResultCode = (int)ResultCodes.ResultCode.InitialPinChange;
                    result.ResultDescription = "Please login with your browser and change your initial PIN.";
                    break;
                case "ZticFWUpdate":
                    result.ResultCode = (int)ResultCodes.ResultCode.FirmwareUpdateRequired;
                    result.ResultDescription = "Update Firmware.";
                    break;
                // Reaching the contract-number prompt is the success case for this step.
                case "ZticAuthGetContractNrDialog":
                    result.ResultCode = (int)ResultCodes.ResultCode.Ok;
                    result.ResultDescription = string.Empty;
                    break;
                // This uses the same code 9 as the default branch; only the description tells a
                // missing card apart from an unknown dialog.
                case "ZticNoCard":
                    result.ResultCode = 9;
                    result.ResultDescription = "The card is not inserted!";
                    break;
                default:
                    result.ResultCode = 9;
                    result.ResultDescription = string.Format("AccessKeyLoginPhase1:Unexpected page received. ({0})", dialogname);
                    break;
            }

            return result;
        }
    }
}
