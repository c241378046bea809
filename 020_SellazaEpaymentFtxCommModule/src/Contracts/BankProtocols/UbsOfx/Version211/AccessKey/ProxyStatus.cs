/*
 * Pairs an ExeResult with a port number. The ExeResult is created up front, so it does not start
 * as null.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.AccessKey
{
    public class ProxyStatus
    {
        public ProxyStatus()
        {
            this.Result = new ExeResult();
        }

        public ExeResult Result { get; set; }
        public int Port { get; set; }
    }
}
