/*
 * Pairs an XML text with a TransactionKeyAES; both are plain settable properties.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    using Common.Crypto;

    public class EbicsXml
    {
        public string Xml { get; set; }

        public TransactionKeyAES TransactionKey { get; set; }
    }
}
