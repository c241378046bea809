using System.Security.Principal;
using Sellaza.Epayment.Common.Database;
using Sellaza.Epayment.Common.Service;
using Sellaza.Epayment.DotNetExtensions.Interfaces;
using Sellaza.Epayment.Ftx.EntityContracts;
using Sellaza.Epayment.Ftx.EntityProvider.Providers;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;
using ZalviRia;
using ZalviRia.ServiceContracts;
using ILogger = Sellaza.Epayment.DotNetExtensions.Interfaces.ILogger;

namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
    /// <summary>
    ///     Class FtzalviRiaFactory.
    /// </summary>
    public class FtzalviRiaFactory : IFtzalviRiaFactory
    {
        private readonly IHelperManager _helperManager;
        private readonly IFtxCallbackSvcProvider _ftxCallbackSvcProvider;
        private readonly UserTokenDTO _userToken;
        private readonly ILogger _logger;
        private readonly string _connectionString;

        /// <summary>
        ///     Initializes a new instance of the <see cref="FtzalviRiaFactory" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="ctx">The CTX.</param>
        public FtzalviRiaFactory(string connectionString, ServiceContext ctx)
        {
            // The connection string is stored as given. It is not opened here and is only used
            // when an entity provider is requested.
            _connectionString = connectionString;
            // The token and logger are read from the context once, at construction. A later change
            // to the context is not seen by this factory.
            _userToken = ctx.UserToken;
            // One helper manager and one callback provider are created per factory and shared by
            // every caller of the properties.
            _helperManager = new ZalviRiaManager("");
            _ftxCallbackSvcProvider = new FtxCallbackSvcProvider();
            _logger = ctx.Logger;
        }

        /// <summary>
        ///     Gets the helper manager.
        /// </summary>
        /// <value>The helper manager.</value>
        public IHelperManager HelperManager
        {
            get { return _helperManager; }
        }

        /// <summary>
        ///     Gets the FTX callback SVC provider.
        /// </summary>
        /// <value>The FTX callback SVC provider.</value>
        public IFtxCallbackSvcProvider FtxCallbackSvcProvider
        {
            get { return _ftxCallbackSvcProvider; }
        }

        /// <summary>
        /// Gets an instance of an entity provider.
        /// This entity provider gets all the context information
        /// from the user token and create the user info content.
        /// </summary>
        /// <returns>IEntityProvider.</returns>
        public IEntityProvider GetEntityProvider()
        {
            // The user's context is copied field by field into a fresh content object on each
            // call. Every entity provider therefore reflects the token captured at construction.
            var content = new UserInfoContent
            {
                UserId = _userToken.UserId,
                Culture = _userToken.Culture,
                LoginDomainId = _userToken.LoginDomainId,
                DeviceIsTrusted = _userToken.DeviceIsTrusted,
                CommunityId = _userToken.CommunityId
            };

            // Each call returns a new entity provider. The caller owns it and no instance is
            // reused.
            return new EntityProvider.Providers.EntityProvider(_connectionString, content, _logger);
        }

        /// <summary>
        /// Gets the connection string the entity providers open.
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// Gets the user token.
        /// </summary>
        /// <value>The user token.</value>
        public UserTokenDTO UserToken
        {
            get
            {
                return _userToken;
            }
        }
    }
}
