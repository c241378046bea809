/*
 * Fills the base request data for the receipt step of an existing transaction. It carries only the
 * host and transaction id and leaves partner, user, order type and order attribute empty. The
 * result is an ebicsRequest in the Receipt phase with a transfer receipt whose code is "0".
 */
namespace NorviVo
{
    class ClassReqConfirmationData : ClassOrderTypeBaseData
    {
        //===========================================================================
        /// <summary>
        /// constructor
        /// </summary>
        public ClassReqConfirmationData(string hostId, string transactionId, ClassClientConfiguration config, string ebicsVersion)
            : base(ebicsVersion, string.Empty)
        {
            this.ebicsTransactionId = transactionId;
            this.hostId = hostId;
            this.config = config;

            this.partnerId = string.Empty;
            this.userId = string.Empty;

            this.orderdetailsOrderType = string.Empty;
            this.orderdetailsOrderAttribute = string.Empty;

            this.useXmldsigReference = true;
            this.useNonce = false;
            // No nonce is created here, unlike the initialisation and HPB request data.
            this.nonce = string.Empty;
            this.sendPubKeys = false;
            this.useOrderId = false;

            this.useStandardOrderParams = true;
            this.transactionPhase = "Receipt";
            this.useTransactionId = true;

            this.rootElementName = "ebicsRequest";

            this.useTransferReceipt = true;
            this.transferReceiptCode = "0";
        }
    }
}
