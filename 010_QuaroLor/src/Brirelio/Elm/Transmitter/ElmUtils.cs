using System;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml;
using Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer;
using Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes;

namespace Brirelio.Elm.Transmitter
{
    /// <summary>
    /// Utility-Klasse für Brirelio:Elm
    /// </summary>
    public static class ElmUtils
    {
        public const String NS_DS = "http://www.w3.org/2000/09/xmldsig#";
        public const String NS_SDC = "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer";
        public const String NS_SDST = "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes";
        public const String NS_SOAPENC = "http://schemas.xmlsoap.org/soap/encoding/";
        public const String NS_SOAPENV = "http://schemas.xmlsoap.org/soap/envelope/";
        public const String NS_XMLENC = "http://www.w3.org/2001/04/xmlenc#";
        public const String NS_WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const String NS_WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        public const String NS_X509TokenProfile10 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0";
        public const String NS_SOAP_MESSAGE_SECURITY = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0";

        public const String PREFIX_DS = "ds";
        public const String PREFIX_SDC = "sdc";
        public const String PREFIX_SDST = "sdst";
        public const String PREFIX_SOAPENC = "soapenc";
        public const String PREFIX_SOAPENV = "soapenv";
        public const String PREFIX_WSSE = "wsse";
        public const String PREFIX_WSU = "wsu";
        public const String PREFIX_XMLENC = "e";

        /// <summary>
        /// Installiert das gegebene Certificate im angegebenen Certificate-Store.
        /// </summary>
        /// <param name="storeName">the name of the store, e.g. <code>StoreName.My</code></param>
        /// <param name="certificateFilename"></param>
        /// <param name="password"></param>
        /// <returns>the installed certificate</returns>
        public static X509Certificate2 InstallCertificate(StoreName storeName, StoreLocation storeLocation, String certificateFilename, String password, X509KeyStorageFlags flags)
        {
            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);
            X509Certificate2 cert;
            // Without a password the file is loaded with default flags, and the flags argument has
            // no effect. With a password, the flags decide how the private key is kept.
            if (string.IsNullOrEmpty(password))
            {
                cert = new X509Certificate2(certificateFilename);
            }
            else
            {
                cert = new X509Certificate2(certificateFilename, password, flags);
            }
            store.Add(cert);
            store.Close();
            return cert;
        }

        public static X509Certificate2 InstallCertificate(StoreName storeName, StoreLocation storeLocation, String certificateFilename, String password)
        {
            // PersistKeySet keeps the imported key file on disk after the certificate object is
            // gone. AddAccessToCertificate needs that file to set its permissions.
            return InstallCertificate(storeName, storeLocation, certificateFilename, password, X509KeyStorageFlags.PersistKeySet);
        }

        public static X509Certificate2 InstallCertificate(StoreName storeName, StoreLocation storeLocation, String certificateFilename)
        {
            // A null password takes the path that loads the file without a password or flags.
            return InstallCertificate(storeName, storeLocation, certificateFilename, null);
        }

        /// <summary>
        /// Adds access to the private key of the given certificate to the given user. The certificates must be
        /// an RSACryptoServiceProvider.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="user"></param>
        public static void AddAccessToCertificate(X509Certificate2 cert, String user)
        {
            // Only keys exposed as RSACryptoServiceProvider are handled. A certificate without a
            // private key, or with another key type, leaves all permissions unchanged.
            RSACryptoServiceProvider rsaCSP = cert.PrivateKey as RSACryptoServiceProvider;
            if (rsaCSP != null)
            {
                // The key file is named after the container's unique name and is searched for in
                // the machine folder first, then in the user folders.
                string keyfilepath = FindKeyLocation(rsaCSP.CspKeyContainerInfo.UniqueKeyContainerName);

                FileInfo fileInfo = new FileInfo(keyfilepath + "\\" + rsaCSP.CspKeyContainerInfo.UniqueKeyContainerName);
                FileSecurity fileSecurity = fileInfo.GetAccessControl();
                System.Security.Principal.NTAccount account = new System.Security.Principal.NTAccount(user);
                // The rule is added to the existing access list rather than replacing it, and it
                // grants full control to the named account.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(account,
                    FileSystemRights.FullControl,
                    AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
        }

        /// <summary>
        /// Returns the folder that stores the key file.
        /// </summary>
        public static String FindKeyLocation(String keyFileName)
        {
            // The machine key folder is checked first. Keys imported for the machine live there
            // and are found before any user key of the same name.
            string commonCertPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string privsCommon = @"Microsoft\Crypto\RSA\MachineKeys";
            string pathCommon = commonCertPath + "\\" + privsCommon;

            string[] fileNames = Directory.GetFiles(pathCommon, keyFileName);
            if (fileNames.Length > 0)
            {
                return pathCommon;
            }

            string appCertPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string privsApp = @"Microsoft\Crypto\RSA\";
            string pathApp = appCertPath + "\\" + privsApp;

            // Each subfolder here belongs to one user account, and only the current user's profile
            // is searched. This call throws if the RSA folder does not exist in that profile.
            string[] directories = Directory.GetDirectories(pathApp);

            if (directories.Length > 0)
            {
                foreach (string directory in directories)
                {
                    fileNames = Directory.GetFiles(directory, keyFileName);
                    if (fileNames.Length > 0)
                    {
                        return directory;
                    }
                }
            }
            //// directory not found

            return "Private key exists but is not accessible";
        }

        /// <summary>
        /// DeclareSalaryRequest auf XML file anlegen!
        /// </summary>
        /// <param name="xmlFile">
        /// Das File im XML Format mit einer DeclareSalaryRequest
        /// </param>
        /// <returns>
        /// Ein DeclareSalaryRequest aus dem validierten XML
        /// </returns>
        public static DeclareSalaryRequest DeclareSalaryRequestFromFile(String xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the load does not fetch DTDs or other external resources that the
            // file refers to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFile);
            // Validation runs before any object is built, so a file that breaks the schemas throws
            // here and nothing is returned.
            ElmValidator.Validate(xmlDoc);

            // Each part comes from the first element with that type's root name, wherever it sits
            // in the document. A part that is absent becomes null.
            RequestContextType rct = GetType<RequestContextType>(xmlDoc);
            JobType jt = GetType<JobType>(xmlDoc);
            SubstitutionType ST = GetType<SubstitutionType>(xmlDoc);
            SalaryDeclarationType sdt = GetType<SalaryDeclarationType>(xmlDoc);
            return new DeclareSalaryRequest(rct, jt, ST, sdt);
        }

        /// <summary>
        /// DeclareSalaryDeferredRequest auf XML file anlegen!
        /// </summary>
        /// <param name="xmlFile">
        /// Das File im XML Format mit einer DeclareSalaryDeferredRequest
        /// </param>
        /// <returns>
        /// Ein DeclareSalaryDeferredRequest aus dem validierten XML
        /// </returns>
        public static DeclareSalaryDeferredRequest DeclareSalaryDeferredRequestFromFile(String xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFile);
            // Same steps as DeclareSalaryRequestFromFile; only the request type that is built
            // differs.
            ElmValidator.Validate(xmlDoc);

            RequestContextType rct = GetType<RequestContextType>(xmlDoc);
            JobType jt = GetType<JobType>(xmlDoc);
            SubstitutionType ST = GetType<SubstitutionType>(xmlDoc);
            SalaryDeclarationType sdt = GetType<SalaryDeclarationType>(xmlDoc);
            return new DeclareSalaryDeferredRequest(rct, jt, ST, sdt);
        }

        /// <summary>
        /// GetContributionsFromDeclareSalaryRequest aus XML-File anlegen
        /// </summary>
        /// <param name="xmlFile">
        /// Das File im XML Format mit einer GetContributionsFromDeclareSalaryRequest
        /// </param>
        /// <returns>
        /// Ein GetContributionsFromDeclareSalaryRequest aus dem validierten XML
        /// </returns>
        public static GetContributionsFromDeclareSalaryRequest GetContributionsFromDeclareSalaryRequestFromFile(String xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFile);
            ElmValidator.Validate(xmlDoc);

            RequestContextType rt = GetType<RequestContextType>(xmlDoc);
            DomainIdentificationType dt = GetType<DomainIdentificationType>(xmlDoc);
            return new GetContributionsFromDeclareSalaryRequest(rt, dt);
        }

        /// <summary>
        /// GetResultFromSynchronizeContractRequest aus einem XML-File anlegen
        /// </summary>
        /// <param name="xmlFile">
        /// Das File im XML Format mit einer GetResultFromSynchronizeContractRequest
        /// </param>
        /// <returns>
        /// Die GetResultFromSynchronizeContractRequest die aus dem XML-File erzeugt wurde
        /// </returns>
        public static GetResultFromSynchronizeContractRequest GetResultFromSynchronizeContractRequestFromFile(String xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFile);
            ElmValidator.Validate(xmlDoc);

            RequestContextType rt = GetType<RequestContextType>(xmlDoc);
            DomainIdentificationType dt = GetType<DomainIdentificationType>(xmlDoc);
            return new GetResultFromSynchronizeContractRequest(rt, dt);
        }

        /// <summary>
        /// GetStatusFromDeclareSalaryDeferredRequest aus einem XML-File anlegen
        /// </summary>
        /// <param name="xmlFile">
        /// Das File im XML Format mit einer GetStatusFromDeclareSalaryDeferredRequest
        /// </param>
        /// <returns>
        /// Die GetStatusFromDeclareSalaryDeferredRequest die aus dem XML-File erzeugt wurde
        /// </returns>
        public static GetStatusFromDeclareSalaryDeferredRequest GetStatusFromDeclareSalaryDeferredRequestFromFile(String xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFile);
            ElmValidator.Validate(xmlDoc);

            RequestContextType rt = GetType<RequestContextType>(xmlDoc);
            // Takes the text of the first JobKey in the container namespace, wherever it occurs in
            // the document.
            String jobKey = xmlDoc.GetElementsByTagName("JobKey", NS_SDC)[0].InnerText;
            return new GetStatusFromDeclareSalaryDeferredRequest(rt, jobKey);
        }

        /// <summary>
        /// GetStatusFromSynchronizeContractDeferredRequest aus einem XML-File anlegen
        /// </summary>
        /// <param name="xmlFile">
        /// Das File im XML Format mit einer GetStatusFromSynchronizeContractDeferredRequest
        /// </param>
        /// <returns>
        /// Die GetStatusFromSynchronizeContractDeferredRequest die aus dem XML-File erzeugt wurde
        /// </returns>
        public static GetStatusFromSynchronizeContractDeferredRequest GetStatusFromSynchronizeContractDeferredRequestFromFile(String xmlFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFile);
            ElmValidator.Validate(xmlDoc);

            RequestContextType rt = GetType<RequestContextType>(xmlDoc);
            String jobKey = xmlDoc.GetElementsByTagName("JobKey", NS_SDC)[0].InnerText;
            return new GetStatusFromSynchronizeContractDeferredRequest(rt, jobKey);
        }

        /// <summary>
        /// Gibt SalaryDeclarationFaultType zurueck
        /// </summary>
        /// <param name="xml">
        /// XML string
        /// </param>
        /// <returns>
        /// SalaryDeclarationFaultType
        /// </returns>
        public static SalaryDeclarationFaultType GetSalaryDeclarationFault(String xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // Unlike the request loaders, fault XML is not checked against the schemas. A missing
            // context or state leaves that property null.
            xmlDoc.LoadXml(xml);

            SalaryDeclarationFaultType sdft = new SalaryDeclarationFaultType();
            FaultContextType fct = GetType<FaultContextType>(xmlDoc);
            FaultStateType fst = GetType<FaultStateType>(xmlDoc);
            sdft.FaultContext = fct;
            sdft.FaultState = fst;

            return sdft;
        }

        /// <summary>
        /// Gibt ein Objekt vom der angefragten Klasse zurück
        /// </summary>
        /// <param name="xmlDoc">
        /// Das XML dokument aus dem der Typ geholt wird
        /// </param>
        /// <returns>
        /// Ein Objekt vom der angefragten Klasse wenn gefunden
        /// </returns>
        private static T GetType<T>(XmlDocument xmlDoc)
        {
            // Root attributes inherited from base types count too. A type without exactly one
            // makes this throw ArgumentException, which points at the type rather than the input
            // file.
            object[] r = typeof(T).GetCustomAttributes(typeof(System.Xml.Serialization.XmlRootAttribute), true);

            // check for Root Attributes
            if (r.Length == 1)
            {
                XmlRootAttribute xra = (XmlRootAttribute)r[0];
                // Elements are matched by local name and namespace anywhere in the document. Only
                // the first match is used, and later ones are ignored.
                XmlNodeList xnl = xmlDoc.GetElementsByTagName(xra.ElementName, xra.Namespace);
                if (xnl.Count == 0) return default(T);

                // The element's own markup is deserialized, so its name matches the type's root
                // name and the serializer accepts it.
                StringReader sr = new StringReader(xnl[0].OuterXml);
                XmlSerializer xs = new XmlSerializer(typeof(T));
                return (T)xs.Deserialize(sr);
            }
            else
            {
                throw new ArgumentException("You need to specify the attribute System.Xml.Serialization.XmlRootAttribute on the type " + typeof(T).Name);
            }
        }
    }
}
