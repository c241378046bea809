/*
 * Configures the base request builder for the HIA order, which sends the user's authentication and
 * encryption public keys compressed in OrderData under an ebicsUnsecuredRequest root, with an
 * OrderID for H003 and without a nonce. The two constructors differ only in frenchWay: when it is
 * true, CreateXml builds the key XML from certificate files named in the configuration instead of
 * the stored authentication key.
 */
namespace NorviVo
{
    class ClassOrderTypeHiaData : ClassOrderTypeBaseData
    {
        /// <summary>
        /// This overload always uses the stored keys, since frenchWay stays false.
        /// </summary>
        public ClassOrderTypeHiaData(string hostId, string partnerId, string userId,
            ClassClientConfiguration config, string ebicsVersion) : base (ebicsVersion, string.Empty)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userId;
            this.config = config;
            this.frenchWay = false;
            this.orderdetailsOrderType = "HIA";
            this.useXmldsigReference = false;
            this.useNonce = false;
            this.sendPubKeys = true;
            this.useOrderId = true;
            this.orderdetailsOrderAttribute = "DZNNN";
            this.rootElementName = "ebicsUnsecuredRequest";
        }

        // for Crypt13 and newer banks
        public ClassOrderTypeHiaData(string hostId, string partnerId, string userId,
            ClassClientConfiguration config, string ebicsVersion, bool frenchWay) : base (ebicsVersion, string.Empty)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userId;
            this.config = config;
            this.frenchWay = frenchWay;
            this.orderdetailsOrderType = "HIA";
            this.useXmldsigReference = false;
            this.useNonce = false;
            this.sendPubKeys = true;
            this.useOrderId = true;
            this.orderdetailsOrderAttribute = "DZNNN";
            this.rootElementName = "ebicsUnsecuredRequest";
        }
    }
}
