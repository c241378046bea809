// Stand-in for the SystemAccess sign-in service (not rebuilt). It checks no password and keeps no
// sessions: Authenticate answers the user that the token names and refuses any other token.
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;

namespace Sellaza.Epayment.SystemAccess.Service
{
    /// <summary>
    /// ISystemTokenService as it is served: Mono's WCF sends an empty answer for an operation that
    /// returns a Task, so the host offers the same operation under the same contract name
    /// answering synchronously.
    /// </summary>
    [ServiceContract(Name = "ISystemTokenService")]
    public interface ISystemTokenServiceHost
    {
        [OperationContract]
        UserTokenDTO Authenticate(string token);
    }

    public class SystemTokenService : ISystemTokenServiceHost
    {
        /// <summary>
        /// A token "UserId@LoginDomainId" (the name the FTX service gives the signed-in user, such
        /// as "42@7") stands for that user; anything else is answered with null.
        /// </summary>
        public UserTokenDTO Authenticate(string token)
        {
            var parts = (token ?? string.Empty).Split('@');
            int userId, loginDomainId;
            if (parts.Length != 2 || !int.TryParse(parts[0], out userId) || !int.TryParse(parts[1], out loginDomainId))
            {
                return null;
            }
            return new UserTokenDTO { Token = token, UserId = userId, LoginDomainId = loginDomainId };
        }

        /// <summary>
        /// Opens the service at http://127.0.0.1:port/SystemAccess/; port 0 takes a free one.
        /// </summary>
        public static ServiceHost Start(int port)
        {
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            var host = new ServiceHost(typeof(SystemTokenService), new Uri("http://127.0.0.1:" + port + "/SystemAccess/"));
            host.AddServiceEndpoint(typeof(ISystemTokenServiceHost), new BasicHttpBinding(), string.Empty);
            host.Open();
            return host;
        }
    }
}
