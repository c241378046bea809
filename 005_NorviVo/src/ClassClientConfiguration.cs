using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ZalviRia.Crypto;

namespace NorviVo
{
    /// <summary>
    /// One EBICS contract, kept in the XML file "&lt;fileBasename&gt;.xml": the bank connection and
    /// subscriber ids, the initialisation state, the subscriber's three key pairs (or the
    /// certificates used instead), the bank's keys and the order ids given out.
    /// </summary>
    class ClassClientConfiguration
    {
        private const string KeyIdIni = "{RSA@INI}";
        private const string KeyIdHiaAuth = "{RSA@HIA_AUTH}";
        private const string KeyIdHiaCrypt = "{RSA@HIA_CRAPT}";
        private const string XmlnsDs = "http://www.w3.org/2000/09/xmldsig#";

        private readonly string configFile;

        public DataSetClientConfig dataSetClientConfig = new DataSetClientConfig();

        // The subscriber's keys: bank-technical signature (INI), authentication and encryption (HIA).
        public ClassKeyHandling keysIni;
        public ClassKeyHandling keysHiaAuth;
        public ClassKeyHandling keysHiaCryp;

        public ClassClientConfiguration(string fileBasename)
        {
            this.configFile = fileBasename + ".xml";
        }

        /// <summary>
        /// Reads the contract file; without one, this is a new subscriber: three key pairs are made
        /// and saved at once.
        /// </summary>
        public void LoadConfigData()
        {
            if (!File.Exists(this.configFile))
            {
                this.keysIni = this.CreateKeys(KeyIdIni);
                this.keysHiaAuth = this.CreateKeys(KeyIdHiaAuth);
                this.keysHiaCryp = this.CreateKeys(KeyIdHiaCrypt);
                this.SaveConfigData();
                return;
            }

            this.dataSetClientConfig.ReadXml(this.configFile, XmlReadMode.IgnoreSchema);
            this.dataSetClientConfig.AcceptChanges();
            this.keysIni = this.LoadKeys(KeyIdIni);
            this.keysHiaAuth = this.LoadKeys(KeyIdHiaAuth);
            this.keysHiaCryp = this.LoadKeys(KeyIdHiaCrypt);
        }

        public void SaveConfigData()
        {
            this.dataSetClientConfig.AcceptChanges();
            this.dataSetClientConfig.WriteXml(this.configFile);
        }

        private ClassKeyHandling CreateKeys(string keyId)
        {
            ClassKeyHandling keys = new ClassKeyHandling();
            keys.CreateRsaKeys();
            this.dataSetClientConfig.DataTableMyKeys.AddDataTableMyKeysRow(keyId, keys.GetKeyBlob());
            return keys;
        }

        /// <summary>
        /// Once the institute uses certificates as keys, each key is the one of its certificate.
        /// </summary>
        private ClassKeyHandling LoadKeys(string keyId)
        {
            string keyBlob;
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            if (institute != null && institute.UseCertsAsKeys)
            {
                string certId = this.GetCertId(institute, keyId);
                keyBlob = this.dataSetClientConfig.DataTableMyCerts.Where(c => c.Id == certId).Select(c => c.Bazooga).FirstOrDefault();
            }
            else
            {
                keyBlob = this.dataSetClientConfig.DataTableMyKeys.Where(k => k.Id == keyId).Select(k => k.Bazooga).FirstOrDefault();
            }

            if (string.IsNullOrEmpty(keyBlob))
            {
                throw new Exception(string.Format("Cannot load '{0}' from '{1}'.", keyId, this.configFile));
            }

            ClassKeyHandling keys = new ClassKeyHandling();
            keys.LoadKeyFromBlob(keyBlob);
            return keys;
        }

        private string GetCertId(DataSetClientConfig.DataTableInstituteRow institute, string keyId)
        {
            switch (keyId)
            {
                case KeyIdIni:
                    return institute.MySignCertId;
                case KeyIdHiaAuth:
                    return institute.MyAuthCertId;
                case KeyIdHiaCrypt:
                    return institute.MyCryptCertId;
                default:
                    throw new Exception(string.Format("Unknown key id '{0}'.", keyId));
            }
        }

        private DataSetClientConfig.DataTableInstituteRow GetInstitute()
        {
            return this.dataSetClientConfig.DataTableInstitute.FirstOrDefault();
        }

        /// <summary>
        /// False (and a line in logPath) when the contract holds no institute yet. The subscriber's
        /// signature version is A005, the one INI announces its key with.
        /// </summary>
        public bool GetContractParameters(string logPath, out string bic, out string protocol, out string dns, out string path, out int port,
            out string hostId, out string partnerId, out string userid, out int initState, out string ebicsVersion, out SignVersion signVersion)
        {
            port = initState = 0;
            bic = protocol = dns = path = hostId = partnerId = userid = ebicsVersion = string.Empty;
            signVersion = SignVersion.A005;
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            if (institute == null)
            {
                ClassLogger.WriteLog(string.Format("No contract in '{0}'.", this.configFile), logPath);
                return false;
            }

            bic = institute.BIC;
            protocol = institute.Protokoll;
            dns = institute.DNS;
            path = institute.Path;
            port = institute.Port;
            hostId = institute.HostID;
            partnerId = institute.PartnerID;
            userid = institute.UserID;
            initState = institute.InitState;
            ebicsVersion = institute.EbicsVersion;
            return true;
        }

        public bool IsDirty(string bic, string protocol, string dns, string path, int port, string hostId, string partnerId, string userid, string ebicsVersion)
        {
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            return institute == null || institute.BIC != bic || institute.Protokoll != protocol || institute.DNS != dns || institute.Path != path
                || institute.Port != port || institute.HostID != hostId || institute.PartnerID != partnerId || institute.UserID != userid
                || institute.EbicsVersion != ebicsVersion;
        }

        /// <summary>
        /// The institute is found by its bank code; a new one starts at state 0, with its own keys.
        /// </summary>
        public void SaveDataTableInstitute(string bic, string protocol, string dns, string path, int port, string hostId, string partnerId, string userid,
            string bankName, string bankOrt, string ebicsVersion)
        {
            DataSetClientConfig.DataTableInstituteRow institute = this.dataSetClientConfig.DataTableInstitute.FirstOrDefault(i => i.BIC == bic);
            if (institute == null)
            {
                institute = this.dataSetClientConfig.DataTableInstitute.NewDataTableInstituteRow();
                institute.BIC = bic;
                institute.InitState = 0;
                this.dataSetClientConfig.DataTableInstitute.AddDataTableInstituteRow(institute);
            }

            institute.Protokoll = protocol;
            institute.DNS = dns.Trim();
            institute.Path = path.Trim();
            institute.Port = port;
            institute.HostID = hostId.Trim();
            institute.PartnerID = partnerId.Trim();
            institute.UserID = userid.Trim();
            institute.Name = bankName;
            institute.Ort = bankOrt;
            institute.EbicsVersion = ebicsVersion;
            this.SaveConfigData();
        }

        /// <summary>
        /// The state only moves forward: a state not above the stored one leaves it, and initState
        /// comes back as the stored state.
        /// </summary>
        public void SaveInitstate(ref int initState)
        {
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            if (institute == null)
            {
                return;
            }

            if (institute.InitState >= initState)
            {
                initState = institute.InitState;
                return;
            }

            institute.InitState = initState;
            this.SaveConfigData();
        }

        /// <summary>
        /// H3K: one certificate serves as signature, authentication and encryption key.
        /// </summary>
        public void SaveInitstate(ref int initState, string certPublicKey, string certPrivateKey, string pwdCertPrivateKey)
        {
            this.SaveInitstate(ref initState);
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            if (institute == null)
            {
                return;
            }

            string certId = string.IsNullOrEmpty(institute.MyAuthCertId) ? Guid.NewGuid().ToString() : institute.MyAuthCertId;
            this.SaveCertRecord(certId, certPublicKey, certPrivateKey, pwdCertPrivateKey);
            institute.MySignCertId = institute.MyAuthCertId = institute.MyCryptCertId = certId;
            institute.UseCertsAsKeys = true;
            this.SaveConfigData();
        }

        /// <summary>
        /// INI with certificates: one certificate each for signature, authentication and encryption.
        /// </summary>
        public void SaveInitstate(ref int initState, string pubKeyFileSign, string privateKeyFileSign, string privateKeyFilePwdSign,
            string pubKeyFileAuth, string privateKeyFileAuth, string privateKeyFilePwdAuth,
            string pubKeyFileCrypt, string privateKeyFileCrypt, string privateKeyFilePwdCrypt)
        {
            this.SaveInitstate(ref initState);
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            if (institute == null)
            {
                return;
            }

            institute.MySignCertId = this.SaveCertRecord(institute.MySignCertId ?? Guid.NewGuid().ToString(), pubKeyFileSign, privateKeyFileSign, privateKeyFilePwdSign);
            institute.MyAuthCertId = this.SaveCertRecord(institute.MyAuthCertId ?? Guid.NewGuid().ToString(), pubKeyFileAuth, privateKeyFileAuth, privateKeyFilePwdAuth);
            institute.MyCryptCertId = this.SaveCertRecord(institute.MyCryptCertId ?? Guid.NewGuid().ToString(), pubKeyFileCrypt, privateKeyFileCrypt, privateKeyFilePwdCrypt);
            institute.UseCertsAsKeys = true;
            this.SaveConfigData();
        }

        /// <summary>
        /// Keeps the certificate's files and, as its key, the key of the private key file.
        /// </summary>
        private string SaveCertRecord(string certId, string certPublicKey, string certPrivateKey, string pwdCertPrivateKey)
        {
            XX509Certificate privateKey = new XX509Certificate(certPrivateKey, null);
            privateKey.SetPassword(pwdCertPrivateKey);
            DataSetClientConfig.DataTableMyCertsRow cert = this.dataSetClientConfig.DataTableMyCerts.FirstOrDefault(c => c.Id == certId)
                ?? this.dataSetClientConfig.DataTableMyCerts.AddDataTableMyCertsRow(certId, null, null, null, null);
            cert.Bazooga = privateKey.GetBazoogaString();
            cert.FilenamePublic = certPublicKey;
            cert.FilenamePrivate = certPrivateKey;
            cert.PwdPrivate = pwdCertPrivateKey ?? string.Empty;
            return certId;
        }

        /// <summary>
        /// The certificate file of a key ("{RSA@HIA_AUTH}", ...). No revocation list or chain is
        /// kept with it, so those come back empty.
        /// </summary>
        public void GetCertFileDetails(string keyId, out string certFile, out string revocationFile, out string chainFile)
        {
            string certId = this.GetCertId(this.GetInstitute(), keyId);
            DataSetClientConfig.DataTableMyCertsRow cert = this.dataSetClientConfig.DataTableMyCerts.FirstOrDefault(c => c.Id == certId);
            if (cert == null)
            {
                throw new Exception(string.Format("No certificate for '{0}'.", keyId));
            }

            certFile = cert.FilenamePublic;
            revocationFile = chainFile = string.Empty;
        }

        /// <summary>
        /// H3K: the order data names the certificate as signature, authentication and encryption
        /// key; the user signature data is its A005 signature with the private key file.
        /// </summary>
        public void CreateXmlAllKeyVersions(string privateKeyFile, string privateKeyFilePwd, ClassCertificate1 certificate, string partnerId, string userId,
            string ebicsXmlns, out string orderData, out string userSignatureData)
        {
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(stringBuilder);
            writer.WriteStartDocument();
            writer.WriteStartElement("H3KRequestOrderData", ebicsXmlns);
            foreach (string[] info in new[]
            {
                new[] { "SignatureCertificateInfo", "SignatureVersion", "A005" },
                new[] { "AuthenticationCertificateInfo", "AuthenticationVersion", "X002" },
                new[] { "EncryptionCertificateInfo", "EncryptionVersion", "E002" },
            })
            {
                writer.WriteStartElement(info[0]);
                writer.WriteStartElement("ds", "X509Data", XmlnsDs);
                writer.WriteElementString("ds", "X509Certificate", XmlnsDs, certificate.GetCertificateBase64());
                writer.WriteEndElement();
                writer.WriteElementString(info[1], info[2]);
                writer.WriteEndElement();
            }

            writer.WriteElementString("PartnerID", partnerId);
            writer.WriteElementString("UserID", userId);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
            orderData = stringBuilder.ToString().Replace("\"utf-16\"", "\"utf-8\"");

            byte[] signature = new XCryptoService().Sign(privateKeyFile, privateKeyFilePwd, orderData);
            userSignatureData = new ClassSign(this.keysIni, this.keysHiaAuth, this.keysHiaCryp)
                .CreateSignatureDataDocument("A005", Convert.ToBase64String(signature), partnerId, userId, SignVersion.A005);
        }

        /// <summary>
        /// The next order id of host, partner and order type: four characters counting up from
        /// "AAAB" (digits A-Z, 0-9). The counter is saved before it is handed out.
        /// </summary>
        public string GetNextOrderID(string hostId, string partnerId, string orderType)
        {
            const string digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            DataSetClientConfig.DataTableOrderIdRow order = this.dataSetClientConfig.DataTableOrderId
                .FirstOrDefault(o => o.HostID == hostId && o.PartnerID == partnerId && o.OrderType == orderType)
                ?? this.dataSetClientConfig.DataTableOrderId.AddDataTableOrderIdRow(hostId, partnerId, orderType, 0);
            order.LastID++;
            this.SaveConfigData();

            string result = string.Empty;
            for (int i = 0, value = order.LastID; i < 4; i++, value /= digits.Length)
            {
                result = digits[value % digits.Length] + result;
            }

            return result;
        }

        /// <summary>
        /// The bank's public keys for hostId, once the user has accepted them.
        /// </summary>
        public void GetBancsPublicKeys(string hostId, out string modulusAuthB64, out string exponentAuthB64, out string versionAuth,
            out string modulusCryptB64, out string exponentCryptB64, out string versionCrypt)
        {
            DataSetClientConfig.DataTablePartnerKeysRow keys = this.dataSetClientConfig.DataTablePartnerKeys.FirstOrDefault(k => k.HostID == hostId && k.Accepted);
            if (keys == null)
            {
                throw new Exception(string.Format("No accepted bank keys found (HostID: {0}).", hostId));
            }

            modulusAuthB64 = keys.ModulusAuthB64;
            exponentAuthB64 = keys.ExponentAuthB64;
            versionAuth = keys.VersionAuth;
            modulusCryptB64 = keys.ModulusCryptB64;
            exponentCryptB64 = keys.ExponentCryptB64;
            versionCrypt = keys.VersionCrypt;
        }

        /// <summary>
        /// The bank's keys of the contract's host as their hashes, to compare with the bank's letter.
        /// </summary>
        public string GetSchluesselDaten4TextBox(out bool isKeyAccepted)
        {
            isKeyAccepted = false;
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            DataSetClientConfig.DataTablePartnerKeysRow keys = institute == null ? null : this.dataSetClientConfig.DataTablePartnerKeys.FirstOrDefault(k => k.HostID == institute.HostID);
            if (keys == null)
            {
                return "*** keine Schlüssel gefunden ***";
            }

            isKeyAccepted = keys.Accepted;
            return string.Format("Hashwert Schlüssel Authentifikation {0}:\r\n{1}\r\n\r\nHashwert Schlüssel Verschlüsselung {2}:\r\n{3}",
                keys.VersionAuth, ClassKeyHandling.GetKeyHash(Convert.FromBase64String(keys.ExponentAuthB64), Convert.FromBase64String(keys.ModulusAuthB64)),
                keys.VersionCrypt, ClassKeyHandling.GetKeyHash(Convert.FromBase64String(keys.ExponentCryptB64), Convert.FromBase64String(keys.ModulusCryptB64)));
        }

        /// <summary>
        /// The user has compared the bank's keys with its letter and accepts them.
        /// </summary>
        public void AcceptKey()
        {
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            DataSetClientConfig.DataTablePartnerKeysRow keys = institute == null ? null : this.dataSetClientConfig.DataTablePartnerKeys.FirstOrDefault(k => k.HostID == institute.HostID);
            if (keys == null)
            {
                throw new Exception("Kann keine öffentlichen Schlüssel des Instituts finden.");
            }

            keys.Accepted = true;
            keys.TsAccespted = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            this.SaveConfigData();
        }

        /// <summary>
        /// What the FTX host keeps of the contract: bank name and place, partner and user id, the
        /// initialisation state (-1 without an institute) and the EBICS version.
        /// </summary>
        public void GetData4FtxDb(out string bankName, out string bankOrt, out string tlnName, out string tlnVorname, out int state, out string ebicsVersion)
        {
            bankName = bankOrt = tlnName = tlnVorname = ebicsVersion = string.Empty;
            state = -1;
            DataSetClientConfig.DataTableInstituteRow institute = this.GetInstitute();
            if (institute == null)
            {
                return;
            }

            bankName = institute.Name;
            bankOrt = institute.Ort;
            tlnName = institute.PartnerID;
            tlnVorname = institute.UserID;
            state = institute.InitState;
            ebicsVersion = institute.EbicsVersion;
        }
    }
}
