/*
 * Maps the ACCTINFOTRNRS reply: the inherited TRNUID, STATUS and CLTCOOKIE, plus an ACCTINFORS
 * holding DTACCTUP and one AccountInfo per repeated ACCTINFO element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    public class AccountInfoTransactionResponse : AbstractTransactionResponse
    {
        [XmlElement(ElementName = "ACCTINFORS")]
        public AccountInfoResponse AcctInfoRs { get; set; }
    }

    public class AccountInfoResponse
    {
        [XmlElement(ElementName = "DTACCTUP")]
        public string DtAcctUp { get; set; }

        [XmlElement(ElementName = "ACCTINFO")]
        public List<AccountInfo> Accounts { get; set; }
    }
}
