/*
 * Maps the BANKID, ACCTID and ACCTTYPE elements of an account block, which is used in both
 * requests and responses.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    public class BankAccount
    {
        public BankAccount()
        {
        }

        /// <summary>
        /// The arguments come in account, bank, type order, which differs from the property order.
        /// Swapping the first two would swap the serialized IDs.
        /// </summary>
        public BankAccount(string accountId, string bankId, string accountType)
        {
            this.BankId = bankId;
            this.AcctId = accountId;
            this.AcctType = accountType;
        }


        [XmlElement(ElementName = "BANKID")]
        public string BankId { get; set; }

        [XmlElement(ElementName = "ACCTID")]
        public string AcctId { get; set; }

        [XmlElement(ElementName = "ACCTTYPE")]
        public string AcctType { get; set; }
    }
}
