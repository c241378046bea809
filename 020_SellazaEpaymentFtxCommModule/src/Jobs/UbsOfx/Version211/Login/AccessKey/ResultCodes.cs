namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey
{
    /// <summary>
    /// Result codes of the access key login phases. Ok is 0 like every other success code;
    /// AccessKeyManager tells a firmware update request by -10. The others are negative so that
    /// they stay apart from the raw codes 9 and 99 that the phases also return.
    /// </summary>
    public static class ResultCodes
    {
        public enum ResultCode
        {
            Ok = 0,
            Exception = -1,
            BadUsage = -2,
            AccessLocked = -3,
            InitialPinChange = -4,
            InvalidAuthorisation = -5,
            FirmwareUpdateRequired = -10,
            FirmwareUpdated = -11,
            FirmwareUpdateFailed = -12
        }
    }
}
