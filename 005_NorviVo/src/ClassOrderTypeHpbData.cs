/*
 * Fills the base request data for an HPB order from the caller's host, partner, user and
 * configuration. It generates a fresh nonce, uses an XML-DSig reference, sends neither public keys
 * nor an order id, and builds an ebicsNoPubKeyDigestsRequest root without standard order
 * parameters.
 */
namespace NorviVo
{
    /// <summary>
    /// Summary description for ClassOrderTypeHpbData.
    /// </summary>
    class ClassOrderTypeHpbData : ClassOrderTypeBaseData
    {
        //===========================================================================
        /// <summary>
        /// constructor
        /// </summary>
        public ClassOrderTypeHpbData(string hostId, string partnerId, string userId, ClassClientConfiguration config, string ebicsVersion)
            : base(ebicsVersion, string.Empty)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userId;
            this.config = config;

            //--------------------------------------------
            this.orderdetailsOrderType = "HPB";
            this.useXmldsigReference = true;
            this.useNonce = true;
            // The nonce is created once per instance, so each HPB request object carries its own
            // nonce.
            this.CreateNonce(out this.nonce);
            this.sendPubKeys = false;
            this.useOrderId = false;
            this.orderdetailsOrderAttribute = "DZHNN";

            //--------------------------------------------
            this.rootElementName = "ebicsNoPubKeyDigestsRequest";

            this.useStandardOrderParams = false;
        }
    }
}
