/*
 * Request side of the account-information exchange: a transaction wrapper that carries TRNUID from
 * the base class and an ACCTINFORQ holding the DTACCTUP date string.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    public class AccountInfoTransactionRequest : AbstractTransactionRequest
    {
        public AccountInfoTransactionRequest()
        {
        }

        /// <summary>
        /// Builds the inner ACCTINFORQ right away, so one constructor call yields an element ready
        /// to serialize.
        /// </summary>
        public AccountInfoTransactionRequest(string transactionId, string dtAcctUp)
            : base(transactionId)
        {
            this.AccountInfoRequest = new AccountInfoRequest(dtAcctUp);
        }

        [XmlElement(ElementName = "ACCTINFORQ")]
        public AccountInfoRequest AccountInfoRequest { get; set; }
    }

    public class AccountInfoRequest
    {
        public AccountInfoRequest()
        { }

        public AccountInfoRequest(string dtAcctUp)
        {
            this.DtAcctUp = dtAcctUp;
        }

        [XmlElement(ElementName = "DTACCTUP")]
        public string DtAcctUp { get; set; }
    }
}
