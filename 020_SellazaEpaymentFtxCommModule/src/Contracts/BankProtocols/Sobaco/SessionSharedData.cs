using System;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    /// <summary>
    /// Holds a session's LastCall time, which is DateTime.MinValue until set.
    /// </summary>
    public class SessionSharedData
    {
        public DateTime LastCall { get; set; }
    }
}
