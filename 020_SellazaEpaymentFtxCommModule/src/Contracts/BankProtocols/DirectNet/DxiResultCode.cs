namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet
{
    /// <summary>
    /// Result codes of a DXI reply that the HTTP manager decides on. TransactionProcessed is the
    /// bank's success; UserAuthorizedItemChoice answers a password login with the tokens to choose
    /// from; NoMt940Files (102) is the "no data" code that both the ESR and the MT940 status
    /// mappings read as no more data; Unknown marks a request that failed before a reply was read.
    /// </summary>
    public enum DxiResultCode
    {
        Unknown = -1,
        TransactionProcessed = 0,
        UserAuthorizedItemChoice = 1,
        NoMt940Files = 102
    }
}
