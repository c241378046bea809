using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    /// <summary>
    /// The order of the login steps for one authentication type; null ends the login.
    /// </summary>
    public interface IAuthenticationAlgorithm
    {
        IStep GetNextStep(EvvizaLoginResult previousStepResult, IStep previousStep);
    }
}
