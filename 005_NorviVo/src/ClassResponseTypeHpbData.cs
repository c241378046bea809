/*
 * Handles the key-management response that carries the bank's public keys and stores those keys in
 * the client configuration. ParseEbicsKeyManagementResponse checks the header and body, verifies
 * the encryption key digest and RSA-decrypts the transaction key with this client's private key.
 * It then AES-decrypts and zlib-decompresses the order data and keeps the result as
 * theXmlFragment. ParseAndImportBankKeys copies the host ID and the authentication and encryption
 * keys from that XML into a new partner-keys row. It asks the user before replacing a row with the
 * same host and versions, then saves the configuration.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zlib;

namespace NorviVo
{
  class ClassResponseTypeHpbData : ClassResponseBase
  {
    /// <summary>
    /// Set to the decrypted, decompressed order data XML by a successful parse.
    /// </summary>
    public string theXmlFragment;

    public ClassResponseTypeHpbData(string responseXML, ClassClientConfiguration config, string ebicsVersion) : base(responseXML, config, ebicsVersion)
    {
    }

    public int ParseResponse()
    {
      // Only the lowercased local name is compared, and any other root throws.
      string strRoot = (responseDoc.DocumentElement).LocalName.ToLower();

      if (strRoot == "ebicskeymanagementresponse")
        return ParseEbicsKeyManagementResponse();

      throw new Exception(String.Format("Unknown Root-Element <{0}>", responseDoc.DocumentElement.LocalName));
    }

    // --------------------------
    // -- Parse Document Method
    // --------------------------

    private int ParseEbicsKeyManagementResponse()
    {
      XmlNodeList xnl = responseDoc.GetElementsByTagName("header", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <header> not found.");

      XmlElement xeHeader = (XmlElement)xnl[0];
      xnl = xeHeader.GetElementsByTagName("ReturnCode", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReturnCode> (in <header>) not found.");
      string strReturnCode = xnl[0].InnerText;

      xnl = xeHeader.GetElementsByTagName("ReportText", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReportText> (in <header>) not found.");
      string strReportText = xnl[0].InnerText;

      xnl = responseDoc.GetElementsByTagName("body", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <body>) not found.");

      XmlElement xeBody = (XmlElement)xnl[0];
      // Both return codes must be present, but nothing below branches on their values.
      xnl = xeBody.GetElementsByTagName("ReturnCode", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <ReturnCode> (in <body>) not found.");

      string bodyReturnCode = xnl[0].InnerText;

      xnl = xeBody.GetElementsByTagName("TransactionKey", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <TransactionKey> not found.");

      // Base64 text of the RSA-encrypted AES transaction key.
      string sEncodedTransactionKeyAndDigestsValue = xnl[0].InnerText;
      byte[] encryptedKey = Convert.FromBase64String(sEncodedTransactionKeyAndDigestsValue);

      xnl = xeBody.GetElementsByTagName("EncryptionPubKeyDigest", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <EncryptionPubKeyDigest> not found.");

      XmlElement xeEncryptionPubKeyDigest = (XmlElement)xnl[0];
      string sEncryptionPubKeyDigestValue = xeEncryptionPubKeyDigest.InnerText;
      string sEncryptionPubKeyDigestAlgorithm = xeEncryptionPubKeyDigest.GetAttribute("Algorithm");
      string sEncryptionPubKeyDigestVersion = xeEncryptionPubKeyDigest.GetAttribute("Version");

      // The version is compared to E002 ignoring case and the algorithm to EbicsDigestMethod; each
      // mismatch throws with the received and expected values.
      if (sEncryptionPubKeyDigestVersion.ToUpper() != "E002")
        throw new Exception(string.Format("Invalid Digest Version (received: {0}, expected: {1}", sEncryptionPubKeyDigestVersion, "E002"));
      if (sEncryptionPubKeyDigestAlgorithm.ToLower() != EbicsDigestMethod.ToLower())
        throw new Exception(string.Format("Invalid Digest Algorithm (received: {0}, expected: {1}", sEncryptionPubKeyDigestAlgorithm, EbicsDigestMethod));

      string sPubModulus = config.keysHiaCryp.GetModulusString(false);
      string sPubExponent = config.keysHiaCryp.GetExponentString(false);
      // The digest computed from this client's encryption public key must match the received text
      // exactly, or the key is not used.
      string sDigest = CreateHash(sPubExponent, sPubModulus);
      if (sEncryptionPubKeyDigestValue != sDigest)
        throw new Exception("Invalid EncryptionPubKeyDigest");
      // False is passed as the OAEP flag, and the private parameters are exported for RsaDecrypt.
      bool orgOaepPadding = false;
      RSAParameters orgRsaParams = config.keysHiaCryp.RsaKeys.ExportParameters(true);
      RijndaelManaged aesAlg = new RijndaelManaged();
      // The IV is 16 zero bytes; only the key comes from the response.
      byte[] orgInitVector = new byte[16];

      aesAlg.IV = orgInitVector;
      aesAlg.Key = RsaDecrypt(encryptedKey, orgRsaParams, orgOaepPadding);

      xnl = xeBody.GetElementsByTagName("OrderData", ebicsNameSpace);
      if ((xnl == null) || (xnl.Count != 1))
        throw new Exception("Node <OrderData> not found.");

      string sEncodedOrderData = xnl[0].InnerText;
      // Order of steps: base64 decode, then AES decrypt with the transaction key, then zlib
      // decompress into a string.
      string orderData = ZlibStream.UncompressString(DecryptToBytesAes(Convert.FromBase64String(sEncodedOrderData), aesAlg.Key, aesAlg.IV));
      theXmlFragment = orderData;

      ParseAndImportBankKeys(orderData);
      return 0;
    }
    // -------------------
    // PARSE CONTENT METHO
    // -------------------

    private void ParseAndImportBankKeys(string xmlFragment)
    {
      XmlDocument doc = new XmlDocument();
      // LoadXml throws on malformed text, which ends the import before any row is created.
      doc.LoadXml(xmlFragment);

      // Unlike the outer parse, these lookups take the first match and accept duplicates.
      XmlNodeList nodes = doc.GetElementsByTagName("AuthenticationPubKeyInfo", ebicsNameSpace);
      if (nodes.Count == 0)
        throw new Exception("Node <AuthenticationPubKeyInfo> not found.");
      XmlElement xeAuth = (XmlElement)nodes[0];

      nodes = doc.GetElementsByTagName("EncryptionPubKeyInfo", ebicsNameSpace);
      if (nodes.Count == 0)
        throw new Exception("Node <EncryptionPubKeyInfo> not found.");
      XmlElement xeEncrypt = (XmlElement)nodes[0];

      DataSetClientConfig.DataTablePartnerKeysRow newKeys = config.dataSetClientConfig.DataTablePartnerKeys.NewDataTablePartnerKeysRow();

      nodes = doc.GetElementsByTagName("HostID", ebicsNameSpace);
      if (nodes.Count == 0)
        throw new Exception("Node <HostID> not found.");
      newKeys.HostID = nodes[0].InnerText;

      // Modulus and Exponent are read from the XML signature namespace and looked up only inside
      // the matching key-info element, which keeps the auth and encryption values apart.
      nodes = xeAuth.GetElementsByTagName("Modulus", "http://www.w3.org/2000/09/xmldsig#");
      if (nodes.Count == 0)
        throw new Exception("Node <AuthenticationPubKeyInfo/Modulus> not found.");
      // Key values are stored as the base64 text received, without decoding.
      newKeys.ModulusAuthB64 = nodes[0].InnerText;

      nodes = xeAuth.GetElementsByTagName("Exponent", "http://www.w3.org/2000/09/xmldsig#");
      if (nodes.Count == 0)
        throw new Exception("Node <AuthenticationPubKeyInfo/Exponent> not found.");
      newKeys.ExponentAuthB64 = nodes[0].InnerText;

      nodes = xeAuth.GetElementsByTagName("AuthenticationVersion", ebicsNameSpace);
      if (nodes.Count == 0)
        throw new Exception("Node <AuthenticationVersion> not found.");
      newKeys.VersionAuth = nodes[0].InnerText;

      nodes = xeEncrypt.GetElementsByTagName("Modulus", "http://www.w3.org/2000/09/xmldsig#");
      if (nodes.Count == 0)
        throw new Exception("Node <EncryptionPubKeyInfo/Modulus> not found.");
      newKeys.ModulusCryptB64 = nodes[0].InnerText;

      nodes = xeEncrypt.GetElementsByTagName("Exponent", "http://www.w3.org/2000/09/xmldsig#");
      if (nodes.Count == 0)
        throw new Exception("Node <EncryptionPubKeyInfo/Exponent> not found.");
      newKeys.ExponentCryptB64 = nodes[0].InnerText;

      nodes = xeEncrypt.GetElementsByTagName("EncryptionVersion", ebicsNameSpace);
      if (nodes.Count == 0)
        throw new Exception("Node <EncryptionPubKeyInfo> not found.");
      newKeys.VersionCrypt = nodes[0].InnerText;

      // A new key row starts unaccepted, stamped with local time, with no acceptance time.
      newKeys.Accepted = false;
      newKeys.TsReceived = DateTime.Now;
      newKeys.SetTsAccesptedNull();

      // A row counts as already existing when the host ID and both version strings all match
      // exactly.
      DataSetClientConfig.DataTablePartnerKeysRow[] dr = (from k in config.dataSetClientConfig.DataTablePartnerKeys
                                                          where k.HostID == newKeys.HostID
                                                             && k.VersionAuth == newKeys.VersionAuth
                                                             && k.VersionCrypt == newKeys.VersionCrypt
                                                          select k).ToArray();

      if (dr.Count() > 0)
      {
        string message = string.Format("Public Keys of '{0}' already exists." + Environment.NewLine + Environment.NewLine + "Overwrite the existring keys?", newKeys.HostID);
        // The modal dialog blocks until answered: Yes deletes only the first match, and No returns
        // without adding or saving anything.
        if (DialogResult.Yes == MessageBox.Show(message, "Existring Public Keys",
                                                MessageBoxButtons.YesNo, MessageBoxIcon.Question))
          dr[0].Delete();
        else
          return;
      }

      // SaveConfigData persists the deletion and the new row together.
      config.dataSetClientConfig.DataTablePartnerKeys.AddDataTablePartnerKeysRow(newKeys);
      config.SaveConfigData();
    }

    // Decoder Methoden
    private string DecodeAndUnZipData(string base64orderData)
    {
      // Base64-decodes and decompresses without the AES step used in the parse above.
      return ZlibStream.UncompressString(Convert.FromBase64String(base64orderData));
    }
  }
}
