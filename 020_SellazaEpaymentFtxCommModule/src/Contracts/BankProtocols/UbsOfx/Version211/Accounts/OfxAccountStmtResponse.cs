/*
 * Target types for reading a version 2.1.1 statement reply with XmlSerializer. They run from the
 * OFX root through the sign-on status, each STMTTRNRS and its STMTRS, down to the individual
 * STMTTRN entries with their UBS memo and detail blocks. Dates and amounts stay as the strings
 * received, so callers must parse them. Elements missing from the reply leave the matching
 * property null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts
{
    [XmlRoot(ElementName = "OFX")]
    public class OfxAccountStatementResponse
    {
        [XmlElement(ElementName = "SIGNONMSGSRSV1")]
        public SignonResponseMessageSetV1 SignOnMsgsRsV1 { get; set; }

        [XmlElement(ElementName = "BANKMSGSRSV1")]
        public BankResponseMessageSetV1 BankMsgsRsV1 { get; set; }
    }

    public class BankResponseMessageSetV1
    {
        /// <summary>
        /// Because the list uses XmlElement, repeated STMTTRNRS siblings fill it directly, without
        /// a wrapper element.
        /// </summary>
        [XmlElement(ElementName = "STMTTRNRS")]
        public List<StatementTransactionResponse> StmtTrnRsList { get; set; }
    }
    public class StatementTransactionResponse : AbstractTransactionResponse
    {
        [XmlElement(ElementName = "STMTRS")]
        public StatementResponse StmtRs { get; set; }
    }

    public class StatementResponse
    {
        [XmlElement(ElementName = "CURDEF")]
        public string CurDef { get; set; }

        [XmlElement(ElementName = "BANKACCTFROM")]
        public BankAccount BankAcctFrom { get; set; }

        [XmlElement(ElementName = "BANKTRANLIST")]
        public BankTransactionList BankTranList { get; set; }

        /// <summary>
        /// LEDGERBAL reuses LedgerBalance, the same BALAMT and DTASOF pair that account info uses
        /// for UBS.BANKACCTINFO.
        /// </summary>
        [XmlElement(ElementName = "LEDGERBAL")]
        public LedgerBalance LedgerBal { get; set; }
    }

    public class BankTransactionList
    {
        [XmlElement(ElementName = "DTSTART")]
        public string DtStart { get; set; }

        [XmlElement(ElementName = "DTEND")]
        public string DtEnd { get; set; }

        [XmlElement(ElementName = "STMTTRN")]
        public List<StatementTransaction> StmtTrn { get; set; }
    }

    public class StatementTransaction
    {
        [XmlElement(ElementName = "TRNTYPE")]
        public string TrnType { get; set; }

        [XmlElement(ElementName = "DTPOSTED")]
        public string DtPosted { get; set; }

        [XmlElement(ElementName = "DTUSER")]
        public string DtUser { get; set; }

        [XmlElement(ElementName = "DTAVAIL")]
        public string DtAvail { get; set; }

        [XmlElement(ElementName = "TRNAMT")]
        public string TrnAmt { get; set; }

        /// <summary>
        /// XmlIgnore keeps this property out of both reading and writing, so it is zero after
        /// deserialization until code sets it. Unlike TrnAmt, it is a decimal.
        /// </summary>
        [XmlIgnore]
        public decimal BalanceAmount { get; set; }

        [XmlElement(ElementName = "MEMO")]
        public string Memo { get; set; }

        /// <summary>
        /// These element names contain dots and must match the reply exactly, because XmlElement
        /// names are case-sensitive.
        /// </summary>
        [XmlElement(ElementName = "UBS.MEMOLIST")]
        public UbsMemoList UbsMemoList { get; set; }

        /// <summary>
        /// Each UBS.STMTTRNDETAIL sibling becomes one list entry holding type, description,
        /// currency and amount strings.
        /// </summary>
        [XmlElement(ElementName = "UBS.STMTTRNDETAIL")]
        public List<UbsStmtTrnDetail> UbsStmtTrnDetailList { get; set; }
    }
    public class UbsStmtTrnDetail
    {
        [XmlElement(ElementName = "UBS.TYPE")]
        public string UbsType { get; set; }

        [XmlElement(ElementName = "UBS.DESC")]
        public string UbsDesc { get; set; }

        [XmlElement(ElementName = "UBS.CURDEF")]
        public string UbsCurDef { get; set; }

        [XmlElement(ElementName = "UBS.AMT")]
        public string UbsAmt { get; set; }
    }
    public class UbsMemoList
    {
        [XmlElement(ElementName = "UBS.MEMOITEM")]
        public List<UbsMemoItem> UbsMemoItems { get; set; }
    }
    public class UbsMemoItem
    {
        [XmlElement(ElementName = "UBS.MEMO")]
        public string UbsMemo { get; set; }
    }
}
