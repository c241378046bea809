/*
 * Sets up the shared request builder for an INI key request: an unsecured root element, no nonce,
 * an OrderID in the order details, and compressed key XML in OrderData.
 */
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order {
    internal class OrderTypeIniData : OrderTypeBaseData {

        #region Constructor
        public OrderTypeIniData(
            IFtxLogManager logger, LogType logType, IHelperManager specificPlatform,
            string hostId, string partnerId, string userId, ClientConfiguration config, string ebicsVersion)
            : base(logger, logType, specificPlatform, ebicsVersion) {
            this.hostId = hostId;

            PartnerId = partnerId;
            UserId = userId;
            // Config may be null here; CreateXml then builds the key data from a new KeyHandling
            // and, for H003, writes a fixed OrderID.
            Config = config;
            orderdetailsOrderType = "INI";

            useXmldsigReference = false;
            useNonce = false;
            sendPubKeys = true;
            useOrderId = true;
            orderdetailsOrderAttribute = "DZNNN";
            rootElementName = "ebicsUnsecuredRequest";
        }
        #endregion
    }
}
