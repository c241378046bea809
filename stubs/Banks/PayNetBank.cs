// Stand-in for the PayNet bank server that 020's PayNet job talks to (being written).
namespace Banks.StandIn {
    public sealed class PayNetBank : BankServer {
        public PayNetBank(string cFolder) : base(cFolder) {
        }
    }
}
