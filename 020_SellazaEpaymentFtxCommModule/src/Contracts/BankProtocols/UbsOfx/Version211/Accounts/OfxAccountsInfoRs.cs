/*
 * Builds the OFX root of an account-information request. The constructor creates the sign-on block
 * and a SIGNUPMSGSRQV1 set. That set in turn creates the ACCTINFOTRNRQ transaction carrying
 * transactionId and dtAcctUp.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    [XmlRoot(ElementName = "OFX")]
    public class OfxAccountInfoRequest
    {
        public OfxAccountInfoRequest()
        {
            
        }

        /// <summary>
        /// SignonRequest reads ubsOfxParams while this constructor runs, so a null value throws
        /// here.
        /// </summary>
        public OfxAccountInfoRequest(string contractNumber, UbsOfxParams ubsOfxParams, bool isLogOut, 
                                                                string transactionId, string dtAcctUp)
        {
            this.SignOnMsgsRqV1 = new SignonRequestMessageSetV1(contractNumber, ubsOfxParams, isLogOut);
            this.AcctInfoTrRq = new SignupRequestMessageSetV1(transactionId, dtAcctUp);
        }

        [XmlElement(ElementName = "SIGNONMSGSRQV1")]
        public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }

        /// <summary>
        /// Despite its name, this property holds the whole signup set. Its serialized name comes
        /// from the attribute.
        /// </summary>
        [XmlElement(ElementName = "SIGNUPMSGSRQV1")]
        public SignupRequestMessageSetV1 AcctInfoTrRq { get; set; }
    }

    public class SignupRequestMessageSetV1
    {
        public SignupRequestMessageSetV1()
        {
        }

        public SignupRequestMessageSetV1(string transactionId, string dtAcctUp)
        {
            this.AcctInfoTrnRq = new AccountInfoTransactionRequest(transactionId, dtAcctUp);
        }

        [XmlElement(ElementName = "ACCTINFOTRNRQ")]
        public AccountInfoTransactionRequest AcctInfoTrnRq { get; set; }
    }
}
