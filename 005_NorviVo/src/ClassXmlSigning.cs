using ZalviRia.Crypto;

namespace NorviVo
{
    /// <summary>
    /// Signs EBICS requests with the subscriber's authentication key (X002).
    /// </summary>
    class ClassXmlSigning : ClassSign
    {
        private readonly string ebicsVersion;

        public ClassXmlSigning(ClassKeyHandling euKey, ClassKeyHandling authKey, ClassKeyHandling cryptKey, string ebicsVersion)
            : base(euKey, authKey, cryptKey)
        {
            this.ebicsVersion = ebicsVersion;
        }

        /// <summary>
        /// Adds the AuthSignature after the request's header: its digest covers every element
        /// marked authenticate="true", its signature (RSA SHA-256, PKCS#1 v1.5) the canonical
        /// SignedInfo. 018's XCryptoService writes it.
        /// </summary>
        public void SignHpbRequest(string requestXml, out string signedRequestXml)
        {
            signedRequestXml = string.Empty;
            new XCryptoService().SignXmlWithMultipleFragments(false, ClassEbicsNameSpaces1.GetEbicsXmlns(this.ebicsVersion),
                new XRSACryptoServiceProvider(this.authKey.RsaKeys), requestXml, ref signedRequestXml);
        }
    }
}
