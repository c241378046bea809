/*
 * Fills the base request data for an INI order, which is sent as an ebicsUnsecuredRequest that
 * carries public keys and an order id but no nonce and no XML-DSig reference. Both constructors
 * apply identical order settings. The second one also stores a public key certificate, a private
 * key file and that file's password on the inherited fields.
 */
namespace NorviVo
{
    /// <summary>
    /// Summary description for ClassOrderTypeIniData.
    /// </summary>
    class ClassOrderTypeIniData : ClassOrderTypeBaseData
    {
        //===========================================================================
        /// <summary>
        /// constructor
        /// </summary>
        public ClassOrderTypeIniData(string hostId, string partnerId, string userId, ClassClientConfiguration config, string ebicsVersion)
            : base(ebicsVersion, string.Empty)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userId;
            this.config = config;

            //--------------------------------------------
            this.orderdetailsOrderType = "INI";
            this.useXmldsigReference = false;
            this.useNonce = false;
            this.sendPubKeys = true;
            this.useOrderId = true;
            this.orderdetailsOrderAttribute = "DZNNN";

            //--------------------------------------------
            this.rootElementName = "ebicsUnsecuredRequest";
        }

        //===========================================================================
        /// <summary>
        /// constructor
        /// </summary>
        public ClassOrderTypeIniData(string hostId, string partnerId, string userId, ClassClientConfiguration config, string ebicsVersion,
             ClassCertificate1 publicKeyCertificate, string privateKeyFile, string privateKeyFilePwd)
            : base(ebicsVersion, string.Empty)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userId;
            this.config = config;

            // Only this overload fills the certificate and private key fields; with the first
            // constructor they keep whatever the base constructor left in them.
            this.certificate = publicKeyCertificate;
            this.privateKeyFile = privateKeyFile;
            this.privateKeyFilePwd = privateKeyFilePwd;

            //--------------------------------------------
            this.orderdetailsOrderType = "INI";
            // These settings must stay in step with the first constructor, since both describe the
            // same INI request.
            this.useXmldsigReference = false;
            this.useNonce = false;
            this.sendPubKeys = true;
            this.useOrderId = true;
            this.orderdetailsOrderAttribute = "DZNNN";

            //--------------------------------------------
            this.rootElementName = "ebicsUnsecuredRequest";
        }
    }

    //----------------------------------------------------------------------------------
}
