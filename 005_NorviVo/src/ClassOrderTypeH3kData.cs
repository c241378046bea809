/*
 * Configures the base request builder for the H3K key transfer. The constructor stores host,
 * partner, user, configuration, certificate and private key file with password, and sets flags so
 * CreateXml sends the compressed key XML and the compressed user signature data, without nonce or
 * OrderID, under an ebicsUnsignedRequest root.
 */
namespace NorviVo
{
    class ClassOrderTypeH3kData : ClassOrderTypeBaseData
    {
        public ClassOrderTypeH3kData(string hostId, string partnerId, string userid, ClassClientConfiguration config,
            string ebicsVersion, ClassCertificate1 publicKeyCertificate, string privateKeyFile, string privateKeyFilePwd) : base (ebicsVersion, string.Empty)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userid;
            this.config = config;
            this.certificate = publicKeyCertificate;
            this.privateKeyFile = privateKeyFile;
            this.privateKeyFilePwd = privateKeyFilePwd;
            this.orderdetailsOrderType = "H3K";
            this.useXmldsigReference = false;
            this.useNonce = false;
            this.sendPubKeys = true;
            this.useOrderId = false;
            this.orderdetailsOrderAttribute = "OZNNN";
            this.rootElementName = "ebicsUnsignedRequest";
        }
    }
}
