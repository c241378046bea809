using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211
{
    /// <summary>
    /// Turns the downloaded account statements into the content of one received file (MT940,
    /// MT942 or the OFX dump).
    /// </summary>
    public interface IFileFormat
    {
        Task<string> GetContent(List<AccountStatementResult> statementList);
    }
}
