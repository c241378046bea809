using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login
{
    /// <summary>
    /// Gives the steps of a login sequence: the first one, then the next one from the last
    /// result, or null when the sequence is complete.
    /// </summary>
    public interface ILoginStepFactory
    {
        IStep GetFirstStep();
        IStep GetStep(BaseLoginResult lastResult);
    }
}
