namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    /// <summary>
    /// Type of a login step: the session is created, the password sent, the challenge answered.
    /// </summary>
    public enum LoginStepType
    {
        eCreateSession,
        eSendPassword,
        eSendChallenge
    }
}
