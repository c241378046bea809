/*
 * Base class for version 2.1.1 request wrappers that gives each one the TRNUID and CLTCOOKIE
 * elements for XML serialization.
 */
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211
{
    public abstract class AbstractTransactionRequest
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create subclasses when reading.
        /// </summary>
        protected AbstractTransactionRequest()
        {
        }

        protected AbstractTransactionRequest(string transactionId)
        {
            this.TransactionId = transactionId;
        }

        [XmlElement(ElementName = "TRNUID")]
        public string TransactionId { get; set; }

        [XmlElement(ElementName = "CLTCOOKIE")]
        public string CltCookie { get; set; }
    }
}
