/*
 * Wraps a transaction response around a statement response that carries the currency, the
 * BANKACCTFROM block and the STMTTRN list.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt
{
    public class STMTTRNRS
    {
        public string TRNUID { get; set; }        
        public STMTRS STMTRS { get; set; }
    }
    public class STMTRS
    {
        public string CURDEF { get; set; }
        public BANKACCTFROM BANKACCTFROM { get; set; }
        public List<STMTTRN> BANKTRANLIST { get; set; }
    }
}
