/*
 * Builds the version 2.1.1 OFX statement request tree for XmlSerializer. The top constructor fans
 * its arguments out. Sign-on data goes to SignonRequestMessageSetV1. The rest travels down through
 * BankRequestMessageSetV1, StatementTransactionRequest and StatementRequest into a BankAccount and
 * an IncTransaction, so one call yields a complete message. Each class also keeps a parameterless
 * constructor, which XmlSerializer requires.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    [XmlRoot(ElementName = "OFX")]
    public class OfxAccountStatementRequest
    {
        public OfxAccountStatementRequest()
        {
        }

        /// <summary>
        /// isLogOut only adds the LOGOUT flag to the sign-on block. The statement part is built
        /// either way.
        /// </summary>
        public OfxAccountStatementRequest(string accountId,
                                          string bankId,
                                          string accountType,
                                          string transactionId,
                                          string contractNumber,
                                          string dtStart,
                                          string dtEnd,
                                          string include,
                                          UbsOfxParams ubsOfxParams,
                                          bool isLogOut)
        {
            this.SignOnMsgsRqV1 = new SignonRequestMessageSetV1(contractNumber, ubsOfxParams, isLogOut);
            this.BankMsgsRqV1 = new BankRequestMessageSetV1(accountId, bankId, accountType, transactionId, dtStart, dtEnd, include);
        }

        [XmlElement(ElementName = "SIGNONMSGSRQV1")]
        public SignonRequestMessageSetV1 SignOnMsgsRqV1 { get; set; }

        [XmlElement(ElementName = "BANKMSGSRQV1")]
        public BankRequestMessageSetV1 BankMsgsRqV1 { get; set; }
    }

    public class BankRequestMessageSetV1
    {
        public BankRequestMessageSetV1()
        {
        }

        public BankRequestMessageSetV1(string accountId, string bankId, string accountType, string transactionId, string dtStart, string dtEnd, string include)
        {
            // When built here, the list holds exactly one transaction. The property uses
            // XmlElement rather than XmlArray, so each entry serializes as a sibling STMTTRNRQ
            // element with no wrapper.
            StmtTrnRqList = new List<StatementTransactionRequest>();
            StmtTrnRqList.Add(new StatementTransactionRequest(accountId, bankId, accountType, transactionId, dtStart, dtEnd, include));
        }

        [XmlElement(ElementName = "STMTTRNRQ")]
        public List<StatementTransactionRequest> StmtTrnRqList { get; set; }
    }

    public class StatementTransactionRequest : AbstractTransactionRequest
    {
        public StatementTransactionRequest()
        {
        }

        /// <summary>
        /// transactionId goes to the base class and is serialized as TRNUID next to STMTRQ.
        /// </summary>
        public StatementTransactionRequest(string accountId, string bankId, string accountType, string transactionId, string dtStart, string dtEnd, string include): base(transactionId)
        {
            this.StmtRq = new StatementRequest(accountId, bankId, accountType, dtStart, dtEnd, include);
        }

        [XmlElement(ElementName = "STMTRQ")]
        public StatementRequest StmtRq { get; set; }
    }

    public class StatementRequest
    {
        public StatementRequest()
        {
        }

        /// <summary>
        /// The account arguments and date arguments are split here into the BANKACCTFROM and
        /// INCTRAN children.
        /// </summary>
        public StatementRequest(string accountId, string bankId, string accountType, string dtStart, string dtEnd, string include)
        {
            this.BankAcctFrom = new BankAccount(accountId, bankId, accountType);
            this.IncTran = new IncTransaction(dtStart, dtEnd, include);
        }

        [XmlElement(ElementName = "BANKACCTFROM")]
        public BankAccount BankAcctFrom { get; set; }

        [XmlElement(ElementName = "INCTRAN")]
        public IncTransaction IncTran { get; set; }
    }
}
