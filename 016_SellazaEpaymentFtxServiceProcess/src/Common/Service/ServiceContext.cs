namespace Sellaza.Epayment.Common.Service
{
    using System;
    using System.Configuration;
    using Sellaza.Epayment.Common.Communication;
    using Sellaza.Epayment.DotNetExtensions.Interfaces;
    using Sellaza.Epayment.SystemAccess.Service.DataContracts;
    using Sellaza.Epayment.SystemAccess.Service.ServiceContracts;

    /// <summary>
    /// What a service call runs with: the caller's user token, the log, and the way to the
    /// sign-in service (SystemAccess) that authenticates tokens.
    /// </summary>
    public class ServiceContext
    {
        /// <summary>
        /// Starts as an empty token, without a token string or user, that a service fills in once
        /// it knows the caller; it carries the culture the services give a caller without a token
        /// (de-CH), since the services' helper factory holds this token from their construction on.
        /// </summary>
        public ServiceContext()
        {
            UserToken = new UserTokenDTO { Culture = "de-CH" };
        }

        public UserTokenDTO UserToken { get; set; }

        public ILogger Logger { get; set; }

        /// <summary>
        /// The database connection string of the user's login domain: the connection string named
        /// "LoginDomain" and the token's LoginDomainId in the configuration (LoginDomain7 for
        /// domain 7). Throws when no user is known or that domain has no connection string.
        /// </summary>
        public string LoginDomain
        {
            get
            {
                if (UserToken == null)
                {
                    throw new InvalidOperationException("No user is signed in, so no login domain is known.");
                }
                var connection = ConfigurationManager.ConnectionStrings["LoginDomain" + UserToken.LoginDomainId];
                if (connection == null)
                {
                    throw new InvalidOperationException("No connection string is configured for login domain " + UserToken.LoginDomainId + ".");
                }
                return connection.ConnectionString;
            }
        }

        /// <summary>
        /// A new client of the sign-in service at the SystemAccessServiceUrl setting, sending the
        /// current token; the caller disposes it.
        /// </summary>
        public ServiceClient<ISystemTokenService> SystemTokenService
        {
            get { return new ServiceClient<ISystemTokenService>(ConfigurationManager.AppSettings["SystemAccessServiceUrl"], UserToken == null ? null : UserToken.Token); }
        }
    }
}
