namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet
{
    /// <summary>
    /// Status of an executed payment file as the bank writes it in UploadResponse.status.
    /// </summary>
    public enum PaymentFileStatus
    {
        OK,
        PARTIAL_OK
    }
}
