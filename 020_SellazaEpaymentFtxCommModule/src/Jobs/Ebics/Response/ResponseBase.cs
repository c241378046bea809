/*
 * Base for parsers of EBICS response XML: holds the raw response, the client configuration and the
 * version, resolves that version's namespace at construction, and reads a bank's stored public RSA
 * key parts from the configured partner keys.
 */
using System;
using System.Linq;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Resources;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response
{
    public class ResponseBase
    {
        /// <summary>
        /// Starts empty; subclasses pass it by reference to the platform parser, which fills it.
        /// </summary>
        public string SignProofString = string.Empty;

        protected string EbicsNameSpace;
        protected const string EbicsDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        protected const string DsNameSpace = "http://www.w3.org/2000/09/xmldsig#";
        protected const string XmldsiGsharp = @"http://www.w3.org/2000/09/xmldsig#";

        protected string ResponseXml;
        protected ClientConfiguration Config;
        protected string EbicsVersion;

        public ResponseBase(string responseXml, ClientConfiguration config, string ebicsVersion)
        {
            ResponseXml = responseXml;
            Config = config;
            EbicsVersion = ebicsVersion;
            EbicsNameSpace = EbicsNameSpaces.GetEbicsXmlns(ebicsVersion);
        }

        /// <summary>
        /// Swaps in a new response without touching Config, the version or the namespace, so the
        /// same object can parse another response.
        /// </summary>
        public void LoadResponseXml(string responseXml)
        {
            ResponseXml = responseXml;
        }

        /// <summary>
        /// Gets the Rsa-Key of the recipient account
        /// </summary>
        protected byte[] GetBankKey(string hostId, RsaKeyType rsaKeyType)
        {
            // Only the first partner-key entry for the host is used.
            var x = Config.DataSetClientConfig.DataTablePartnerKeys.Where(pk => pk.HostID == hostId).ToArray();
            if (x.Length == 0)
                throw new Exception(string.Format("No keys for HostId '{0}' found.", hostId));

            string searchedB64string = string.Empty;
            // BancsPubAuth and BancsPubCrypt match no case, so they leave the string empty and
            // throw below.
            switch (rsaKeyType)
            {
                case RsaKeyType.PublicAuthExp:
                    searchedB64string = x[0].ExponentAuthB64;
                    break;
                case RsaKeyType.PublicAuthModulus:
                    searchedB64string = x[0].ModulusAuthB64;
                    break;
                case RsaKeyType.PublicCryptExp:
                    searchedB64string = x[0].ExponentCryptB64;
                    break;
                case RsaKeyType.PublicCryptModulus:
                    searchedB64string = x[0].ModulusCryptB64;
                    break;
            }

            if (string.IsNullOrEmpty(searchedB64string))
                throw new Exception(string.Format("No keys for HostId '{0}' found. (Invalid 'searchedB64string')", hostId));

            byte[] result = Convert.FromBase64String(searchedB64string);

            // A key part that decodes to 257 or 129 bytes with a leading zero byte loses that
            // byte, giving 256 or 128 bytes; any other length is returned as decoded.
            if (result[0] == 0)
            {
                if (result.Length == 257 || result.Length == 129)
                    return result.Skip(1).ToArray();
            }
            return result;
        }

        protected enum RsaKeyType
        {
            BancsPubAuth = 0,
            BancsPubCrypt = 1,

            PublicAuthExp = 2,
            PublicAuthModulus = 3,

            PublicCryptExp = 4,
            PublicCryptModulus = 5
        }        
    }
}
