// Stand-in for the Avaloq bank server that 020's Avaloq job talks to (being written).
namespace Banks.StandIn {
    public sealed class AvaloqBank : BankServer {
        public AvaloqBank(string cFolder) : base(cFolder) {
        }
    }
}
