using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes
{
    /// <summary>
    /// Reads the bank's reply to an uploaded file (DTA or PAIN001) into a Result: 0 when the file
    /// was taken, else the bank's code or 99.
    /// </summary>
    public interface IResponseProcessor
    {
        Task<Result> GetResult(string logGuid, string xmlResponse, string dtaFileName);
    }
}
