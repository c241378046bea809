namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Creates the transaction id of a request from the session's counter.
    /// </summary>
    public delegate string GetTransactionIdDelegate(int transactionIdCounter);

    /// <summary>
    /// Creates the transaction id of a request from a seed and the session's counter.
    /// </summary>
    public delegate string GetTransactionIdWithSeedDelegate(string transactionIdSeed, int transactionIdCounter);
}
