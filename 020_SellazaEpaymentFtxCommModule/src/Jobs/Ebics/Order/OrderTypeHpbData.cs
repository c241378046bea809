/*
 * Sets up the shared request builder for an HPB request: a nonce and timestamp go into the static
 * header, and there is no OrderID, OrderData or signature data.
 */
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order {
    public class OrderTypeHpbData : OrderTypeBaseData {

        #region Constructor

        public OrderTypeHpbData(
            IFtxLogManager logger, LogType logType, IHelperManager specificPlatform,
            string hostId, string partnerId, string userId, ClientConfiguration config, string ebicsVersion)
            : base(logger, logType, specificPlatform, ebicsVersion) {
            this.hostId = hostId;

            PartnerId = partnerId;
            UserId = userId;
            Config = config;
            orderdetailsOrderType = "HPB";

            useXmldsigReference = true;
            useNonce = true;
            // The nonce is created once per instance, so repeated CreateXml calls on one object
            // send the same nonce.
            CreateNonce(out nonce);
            // With no keys, signature data or segments to send, CreateXml writes an empty body.
            sendPubKeys = false;
            useOrderId = false;
            orderdetailsOrderAttribute = "DZHNN";
            rootElementName = "ebicsNoPubKeyDigestsRequest";
            useStandardOrderParams = false;
        }
        #endregion
    }
}
