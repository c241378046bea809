namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    /// <summary>
    /// Result of an upload: whether the bank took the file, else the error text.
    /// </summary>
    public class GenericUploadRc
    {
        public bool Success;
        public string ErrMsg;
    }
}
