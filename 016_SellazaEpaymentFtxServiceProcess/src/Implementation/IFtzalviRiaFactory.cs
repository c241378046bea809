using Sellaza.Epayment.Ftx.EntityContracts;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// What the business layer is built from: the platform helpers, the callback provider, the
    /// store (and its connection string, which the communication module's service is handed) and
    /// the caller's token.
    /// </summary>
    public interface IFtzalviRiaFactory
    {
        IHelperManager HelperManager { get; }

        IFtxCallbackSvcProvider FtxCallbackSvcProvider { get; }

        IEntityProvider GetEntityProvider();

        string ConnectionString { get; }

        UserTokenDTO UserToken { get; }
    }
}
