/*
 * Sets up the shared request builder for an HIA key request: an unsecured root element, no nonce,
 * an OrderID in the order details, and compressed key XML in OrderData.
 */
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order {
    public class OrderTypeHiaData : OrderTypeBaseData {

        #region Constructor
        public OrderTypeHiaData(
            IFtxLogManager logger, LogType logType, IHelperManager specificPlatform,
            string hostId, string partnerId, string userId, ClientConfiguration config, string ebicsVersion)
            : base(logger, logType, specificPlatform, ebicsVersion) {
            this.hostId = hostId;

            PartnerId = partnerId;
            UserId = userId;
            Config = config;
            orderdetailsOrderType = "HIA";

            useXmldsigReference = false;
            useNonce = false;
            // With Config set, CreateXml builds this key data from the configured HIA encryption
            // and authentication keys.
            sendPubKeys = true;
            useOrderId = true;
            orderdetailsOrderAttribute = "DZNNN";
            rootElementName = "ebicsUnsecuredRequest";
        }
        #endregion
    }
}
