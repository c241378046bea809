/*
 * Per-session transaction id state: a counter plus the GetTransactionId and
 * GetTransactionIdWithSeed delegates.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class SessionSharedData
    {
        public int TransactionIdCounter { get; set; }
        public GetTransactionIdDelegate GetTransactionId { get; set; }
        public GetTransactionIdWithSeedDelegate GetTransactionIdWithSeed { get; set; }
    }
}
