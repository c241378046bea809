/*
 * Parses an EBICS key-management response carrying the bank's public keys and stores them in the
 * client configuration. ParseResponse checks the root element, then the platform's EbicsManager
 * decodes the response with the client's own HIA keys. The manager returns the bank's
 * authentication and encryption key parts, their versions and the acceptance data. These become a
 * partner-key row that replaces any row for the same host and versions.
 */
using System;
using System.Xml.Linq;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using System.Linq;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response
{
    public class ResponseTypeHpbData :
        ResponseBase
    {
        private readonly IHelperManager _specificPlatform;
        public string TheXmlFragment;

        public ResponseTypeHpbData(IHelperManager specificPlatform, string responseXML, ClientConfiguration config, string ebicsVersion)
            : base(responseXML, config, ebicsVersion)
        {
            _specificPlatform = specificPlatform;
        }

        public int ParseResponse()
        {
            var xmlDoc = XDocument.Parse(ResponseXml, LoadOptions.PreserveWhitespace);
            if (xmlDoc == null || xmlDoc.Root == null)
                throw new Exception("Response document is null");

            string rootName = xmlDoc.Root.Name.LocalName.ToLower();
            // Matched on the lower-cased local name, so namespace and prefix do not matter.
            if (rootName == "ebicskeymanagementresponse")
                return ParseEbicsKeyManagementResponse();
            
                        throw new Exception(string.Format("Unknown Root-Element <{0}>", xmlDoc.Root.Name.LocalName));
        }

        private int ParseEbicsKeyManagementResponse()
        {
            string modulusStr = Config.KeysHiaCryp.GetModulusString(false);
            string exponentStr = Config.KeysHiaCryp.GetExponentString(false);
            var rsaKeys = Config.KeysHiaCryp.RsaKeys;

            string xmlFragment;
            string bankModulusB64Str;
            string hostId;
            string bankExponentB64Str;
            string versionAuth;
            string bankExponentCryptB64Str;
            string bankModulusCryptB64Str;
            string versionCrypt;
            bool accepted;
            DateTime tsReceived;
            DateTime? tsAccepted;
            _specificPlatform.EbicsManager.ParseEbicsKeyManagementResponse(ResponseXml, EbicsNameSpace,
                            modulusStr, exponentStr, rsaKeys, out xmlFragment, out hostId,
                            out bankModulusB64Str, out bankExponentB64Str, out versionAuth,
                            out bankModulusCryptB64Str, out bankExponentCryptB64Str, out versionCrypt,
                            out accepted, out tsReceived, out tsAccepted);

            // The row is built in memory, and only the in-memory DataTablePartnerKeys list changes
            // here.
            var partnerKeys = new DataTablePartnerKeys();
            partnerKeys.ExponentAuthB64 = bankExponentB64Str;
            partnerKeys.ExponentCryptB64 = bankExponentCryptB64Str;
            partnerKeys.HostID = hostId;
            partnerKeys.ModulusAuthB64 = bankModulusB64Str;
            partnerKeys.ModulusCryptB64 = bankModulusCryptB64Str;
            // The accepted timestamp is stored as text from ToString, while TsReceived keeps the
            // DateTime.
            partnerKeys.TsAccespted = ((tsAccepted != null) ? tsAccepted.ToString() : null);
            partnerKeys.TsReceived = tsReceived;
            partnerKeys.VersionAuth = versionAuth;
            partnerKeys.VersionCrypt = versionCrypt;
            partnerKeys.Accepted = accepted;

            //Delete the dataset if allready in this table 
            if (Config.DataSetClientConfig.DataTablePartnerKeys.Where(k => k.HostID == hostId && k.VersionAuth == versionAuth && k.VersionCrypt == versionCrypt).ToArray().Any())
                Config.DataSetClientConfig.DataTablePartnerKeys.RemoveAll(k => k.HostID == hostId && k.VersionAuth == versionAuth && k.VersionCrypt == versionCrypt);

            // add partner key entry
            Config.DataSetClientConfig.DataTablePartnerKeys.Add(partnerKeys);
            // GetBankKey takes the first row for a host, so a row for the same host with other
            // versions that is already in the list keeps being used ahead of this appended one.
            return 0;
        }
    }
}
