/*
 * Target types for reading a version 2.1.1 account-information reply. The OFX root holds the
 * sign-on status and a signup set whose ACCTINFOTRNRS carries the account list. Each AccountInfo
 * pairs UBS descriptive fields with a BANKACCTINFO block, an INVACCTINFO block, or both. Any block
 * the reply lacks stays null.
 */
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    [XmlRoot(ElementName = "OFX")]
    public class OfxAccountInfoResponse
    {
        [XmlElement(ElementName = "SIGNONMSGSRSV1")]
        public SignonResponseMessageSetV1 SignOnMsgsRsqV1 { get; set; }

        [XmlElement(ElementName = "SIGNUPMSGSRSV1")]
        public SignupResponseMessageSetV1 SignUpMsgRsV1 { get; set; }
    }

    public class SignupResponseMessageSetV1
    {
        [XmlElement(ElementName = "ACCTINFOTRNRS")]
        public AccountInfoTransactionResponse AcctInfoTrnRs { get; set; }
    }

    public class AccountInfo
    {
        [XmlElement(ElementName = "DESC")]
        public string Desc { get; set; }

        [XmlElement(ElementName = "UBS.IBAN")]        
        public string UbsIBAN { get; set; }

        [XmlElement(ElementName = "UBS.LABEL")]
        public string UbsLabel { get; set; }

        [XmlElement(ElementName = "UBS.HOLDER")]
        public string UbsHolder { get; set; }

        [XmlElement(ElementName = "UBS.CURRENCY")]
        public string UbsCurrency { get; set; }

        /// <summary>
        /// Bank accounts reuse BankAccount, so ACCTTYPE is read here the same way as in statement
        /// requests.
        /// </summary>
        [XmlElement(ElementName = "BANKACCTINFO")]
        public BankAccountInfo BankAcctInfo { get; set; }

        [XmlElement(ElementName = "INVACCTINFO")]
        public InvestmentAccountInfo InvAcctInfo { get; set; }
    }

    /// <summary>
    /// Bank info and investment info both map UBS.BANKACCTINFO to LedgerBalance, which gives a
    /// balance amount string and an as-of date string.
    /// </summary>
    public class BankAccountInfo
    {
        [XmlElement(ElementName = "BANKACCTFROM")]
        public BankAccount BankAcctFrom { get; set; }

        [XmlElement(ElementName = "UBS.BANKACCTINFO")]
        public LedgerBalance UbsBankAcctInfo { get; set; }
    }

    public class InvestmentAccountInfo
    {
        [XmlElement(ElementName = "INVACCTFROM")]
        public InvestmentAccount InvAcctFrom { get; set; }

        [XmlElement(ElementName = "UBS.BANKACCTINFO")]
        public LedgerBalance UbsBankAcctInfo { get; set; }
    }
    /// <summary>
    /// Identifies an investment account by broker ID and account ID instead of by bank ID and type.
    /// </summary>
    public class InvestmentAccount
    {
        [XmlElement(ElementName = "BROKERID")]
        public string BrokerId { get; set; }

        [XmlElement(ElementName = "ACCTID")]
        public string AcctId { get; set; }
    }
    public class LedgerBalance
    {
        [XmlElement(ElementName = "BALAMT")]
        public string BalAmt { get; set; }

        [XmlElement(ElementName = "DTASOF")]
        public string DtAsof { get; set; }
    }
}
