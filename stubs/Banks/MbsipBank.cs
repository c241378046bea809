// Stand-in for the Mbsip bank server that 020's Mbsip job talks to (being written).
namespace Banks.StandIn {
    public sealed class MbsipBank : BankServer {
        public MbsipBank(string cFolder) : base(cFolder) {
        }
    }
}
