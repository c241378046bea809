/*
 * Maps the SONRS sign-on reply: the STATUS block plus the server timestamp and the language, both
 * kept as strings.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login
{
    public class SignonResponseMessageSetV1
    {
        [XmlElement(ElementName = "SONRS")]
        public SignonResponse SignOnResponse { get; set; }
    }

    public class SignonResponse
    {
        [XmlElement(ElementName = "STATUS")]
        public Status Status { get; set; }

        [XmlElement(ElementName = "DTSERVER")]
        public string DtServer { get; set; }

        [XmlElement(ElementName = "LANGUAGE")]
        public string Language { get; set; }
    }
}
