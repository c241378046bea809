/*
 * Maps the INCTRAN block of a statement request: the start date, the end date and the INCLUDE
 * flag. All three pass through as preformatted strings with no checks.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    public class IncTransaction
    {
        public IncTransaction()
        {
        }

        public IncTransaction(string dtStart, string dtEnd, string include)
        {
            this.DtStart = dtStart;
            this.DtEnd = dtEnd;
            this.Include = include;
        }


        [XmlElement(ElementName = "DTSTART")]
        public string DtStart { get; set; }

        [XmlElement(ElementName = "DTEND")]
        public string DtEnd { get; set; }

        [XmlElement(ElementName = "INCLUDE")]
        public string Include { get; set; }
    }
}
