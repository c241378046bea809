/*
 * An OFX root that holds only a sign-on set. The LOGOUT value in its SignonRequest controls
 * whether it logs out.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login.OfflineReader
{
    [XmlRoot(ElementName = "OFX")]
    public class OfxLogOutRequest
    {
        [XmlElement(ElementName = "SIGNONMSGSRQV1")]
        public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }
    }
}
