namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    /// <summary>
    /// Result of a download. A secondary job reports through SecondJobRc and SecondJobErrMsg
    /// (1 success, 9 failure) instead of saving a job result; Ack holds a parsed UBS
    /// acknowledgement.
    /// </summary>
    public class GenericDownloadRc
    {
        public bool Success;
        public bool Nodata;
        public int DataLen;
        public string ErrMsg;
        public int SecondJobRc;
        public string SecondJobErrMsg;
        public UbsAck Ack;
    }
}
