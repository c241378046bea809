namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Outcome of a job step. JobBase.UpdateState turns it into the item state: IspContinue is
    /// success, IspNoMoreData no data, IspError some error, IspTerminate and IspFatalError a fatal error.
    /// </summary>
    public enum ExeStatus
    {
        IspContinue,
        IspNoMoreData,
        IspError,
        IspTerminate,
        IspFatalError
    }
}
