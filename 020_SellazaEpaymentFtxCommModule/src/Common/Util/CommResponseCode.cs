namespace Sellaza.Epayment.Ftx.CommModule.Common.Util
{
    /// <summary>
    /// Result codes of a bank call: Success is 0 like every success code; UnknownError is the 9
    /// that the sibling handlers give an answer they cannot read.
    /// </summary>
    public enum CommResponseCode
    {
        Success = 0,
        UnknownError = 9
    }
}
