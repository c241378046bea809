using System.Collections.Generic;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.FileFormat
{
    /// <summary>
    /// Turns the downloaded account statements into the content of one received file (MT940,
    /// MT942 or the OFX dump).
    /// </summary>
    public interface IFileFormat
    {
        string GetContent(List<AccountStatementDownloadResponse> statementList);
    }
}
