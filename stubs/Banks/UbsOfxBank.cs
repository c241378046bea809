// Stand-in for the UbsOfx bank server that 020's UbsOfx job talks to (being written).
namespace Banks.StandIn {
    public sealed class UbsOfxBank : BankServer {
        public UbsOfxBank(string cFolder) : base(cFolder) {
        }
    }
}
