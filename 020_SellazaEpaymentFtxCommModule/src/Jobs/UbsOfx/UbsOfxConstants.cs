namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx
{
    /// <summary>
    /// Holds constant values. Classname = UbsOfxConstants
    /// </summary>
    public static class UbsOfxConstants
    {
        #region Constants

        /// <summary>
        /// Readonly, not const, so dependents read the current value at runtime.
        /// </summary>
        public static readonly string URL = "https://ofxch.ubs.com/ofx/2_1_1/";

        /// <summary>
        /// Gets ENCODING.
        /// </summary>
        public static readonly string ENCODING = "UTF-8";

        /// <summary>
        /// Gets SW Code.
        /// </summary>
        public static readonly string SW_CODE_DEFAULT_VALUE = "FTX";

        /// <summary>
        /// Gets SW Version.
        /// </summary>
        public static readonly string SW_VERSION_DEFAULT_VALUE = "2.1.50.0";

        /// <summary>
        /// Gets User Agent.
        /// </summary>
        public static readonly string USER_AGENT = "OFXAPI";

        /// <summary>
        /// Gets User Agent Access Key.
        /// </summary>
        public static readonly string USER_AGENT_ACCESS_KEY = "OFX Client";

        /// <summary>
        /// TRANSACTION_ID_LENGTH.
        /// </summary>
        public const int TRANSACTION_ID_LENGTH = 36;

        /// <summary>
        /// UBS_INI_FILE_NAME.
        /// </summary>
        public const string UBS_INI_FILE_NAME = @".\UbsPhoenix.Ini";

        /// <summary>
        /// FILE_TYPE_DTA.
        /// </summary>
        public const string FILE_TYPE_DTA = "AUTO.PTK.OFX";

        /// <summary>
        /// INcoming MT 940 file name.
        /// </summary>
        public const string IN_MT940_FILE_NAME = "AccStmts.Ofx";

        /// <summary>
        /// INcoming MT942VM file name.
        /// </summary>
        public const string IN_MT942VM_FILE_NAME = "AccVM.Ofx";

        /// <summary>
        /// Outgoing file extension.
        /// </summary>
        public const string OFX_FILE_EXTENSION = "OFX.STMTS";

        #endregion
    }
}
