using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    /// <summary>
    /// Turns a bank response code into a user-facing login error message from the string resources.
    /// </summary>
    internal class ErrorHelper
    {
        private ErrorHelper() { }

        /// <summary>
        /// Lazily created on first use of Instance; GetErrorMessage is static and does not use it.
        /// </summary>
        private static ErrorHelper instance;

        public static ErrorHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ErrorHelper(); 
                }
                return instance;
            }
        }

        /// <summary>
        /// A null response or an empty code gives the generic LoginFailed text. Codes 10001, 10010,
        /// 10013 and 10025 map to their own resource strings. Any other code returns the bank's own
        /// Message as it is.
        /// </summary>
        public static string GetErrorMessage(BankResponse bankRes)
        {
            string ret = StringResource.LoginFailed;

            if (bankRes == null || string.IsNullOrEmpty(bankRes.Code))
            {
                return ret;
            }

            switch (bankRes.Code)
            {
                case "10001":
                    ret = StringResource.EVVIZA_Error10001;
                    break;
                case "10010":
                    ret = StringResource.EVVIZA_Error10010;
                    break;
                case "10025":
                    ret = StringResource.EVVIZA_SmartIdTokenNotActivated;
                    break;
                case "10013":
                    ret = StringResource.EVVIZA_Error10013;
                    break;
                default:
                    ret = bankRes.Message;
                    break;
            }

            return ret;
        }
    }
}
