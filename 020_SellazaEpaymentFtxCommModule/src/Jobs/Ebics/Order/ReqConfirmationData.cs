/*
 * Sets up the shared request builder for the receipt step of an existing transaction. The header
 * names only the host and transaction ID, the mutable part states the Receipt phase, and the body
 * holds a TransferReceipt.
 */
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order {
    internal class ReqConfirmationData : OrderTypeBaseData {

        #region Constructor

        public ReqConfirmationData(IFtxLogManager logger, LogType logType, IHelperManager specificPlatform, string hostId, string transactionId, ClientConfiguration config, string ebicsVersion)
            : base(logger, logType, specificPlatform, ebicsVersion) {

            ebicsTransactionId = transactionId;
            this.hostId = hostId;

            Config = config;

            // Partner, user and order fields are cleared; because useTransactionId is set,
            // CreateXml does not write them.
            PartnerId = string.Empty;
            UserId = string.Empty;
            orderdetailsOrderType = string.Empty;
            orderdetailsOrderAttribute = string.Empty;

            useXmldsigReference = true;
            useNonce = false;
            nonce = string.Empty;
            sendPubKeys = false;
            useOrderId = false;
            useStandardOrderParams = true;

            transactionPhase = "Receipt";
            useTransactionId = true;
            rootElementName = "ebicsRequest";
            useTransferReceipt = true;
            // This code is written as it is into the ReceiptCode element.
            transferReceiptCode = "0";
        }
        #endregion
    }
}
