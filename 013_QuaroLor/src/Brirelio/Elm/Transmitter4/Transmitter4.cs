/*
 * Builds and checks the SOAP messages of a salary declaration client, and applies message-level
 * security to them. ElmUtils loads certificates, installs them into a store and grants key access,
 * reads request and fault objects out of XML, and holds the namespace URIs and prefixes that the
 * XPath queries use. ElmValidator checks documents against three schemas embedded in the assembly
 * before they are deserialized. ProtectionLevelBehavior, set up through its configuration element,
 * replaces WCF's channel protection requirements. EncryptionUtils then encrypts the outgoing SOAP
 * body, and decrypts and fault-checks replies, by working on the XmlDocument directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
	public static class ElmUtils
	{
		/// <summary>
		/// Loads a certificate from a file without a password, so any private key in the file is
		/// not read.
		/// </summary>
		public static X509Certificate2 CreateCertificate2FromFile(String certificateFilename)
		{
			return new X509Certificate2(certificateFilename);
		}

		/// <summary>
		/// When the password is null or empty, the flags are ignored as well and the certificate is
		/// loaded by file name alone.
		/// </summary>
		public static X509Certificate2 CreateCertificate2FromFile(String certificateFilename, String password, X509KeyStorageFlags flags)
		{
			X509Certificate2 cert;
			if (String.IsNullOrEmpty(password))
			{
				cert = new X509Certificate2(certificateFilename);
			}
			else
			{
				cert = new X509Certificate2(certificateFilename, password, flags);
			}
			return cert;
		}
		
		/// <summary>
		/// Installing the certificate 
		/// </summary>
		/// <param name="storeName">StoreName</param>
		/// <param name="storeLocation">StoreLocation</param>
		/// <param name="certificateFilename">Filename with the certificate to install</param>
		/// <param name="password">Password of the certificate if needed</param>
		/// <returns>The installed certificate</returns>
		public static X509Certificate2 InstallCertificate(StoreName storeName, StoreLocation storeLocation, String certificateFilename, String password, X509KeyStorageFlags flags)
		{
			// Install
			X509Store store = new X509Store(storeName, storeLocation);
			// ReadWrite is required because Add writes to the store; opening read-only would make
			// Add throw.
			store.Open(OpenFlags.ReadWrite);
			X509Certificate2 cert;
			// An empty or null password loads the file without a password or flags, just as in
			// CreateCertificate2FromFile.
			if (String.IsNullOrEmpty(password))
			{
				cert = new X509Certificate2(certificateFilename);
			}
			else
			{
				cert = new X509Certificate2(certificateFilename, password, flags);
			}
			store.Add(cert);
			store.Close();
			// Mono's store keeps only the certificate and looks for its private key in the key
			// container named after the certificate's hash, so the key is put there as well.
			var monoCertificate = Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
			// On .NET Framework, Type.GetType returns null when the Mono assembly cannot be
			// resolved, so this block runs only under Mono and only for certificates carrying a
			// private key.
			if (monoCertificate != null && cert.HasPrivateKey)
			{
				var hash = (byte[])monoCertificate.GetProperty("Hash").GetValue(Activator.CreateInstance(monoCertificate, cert.RawData));
				// The hash bytes are written as hex with the dashes removed, for example {0xAB,
				// 0x01} becomes "AB-01" and then "AB01". A LocalMachine store maps to the machine
				// key store; any other location uses the user store.
				var csp = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = BitConverter.ToString(hash).Replace("-", ""), Flags = storeLocation == StoreLocation.LocalMachine ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags });
				// The full private key, including private parameters, is copied into the named
				// container; PersistKeyInCsp then keeps it there after this provider is released.
				csp.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
				csp.PersistKeyInCsp = true;
			}
			return cert;
		}

		public static X509Certificate2 InstallCertificate(StoreName storeName, StoreLocation storeLocation, String certificateFilename, String password)
		{
			// PersistKeySet keeps the imported private key on disk, so it is still there after the
			// process exits.
			return InstallCertificate(storeName, storeLocation, certificateFilename, password, X509KeyStorageFlags.PersistKeySet);
		}

		public static X509Certificate2 InstallCertificate(StoreName storeName, StoreLocation storeLocation, String certificateFilename)
		{
			// A null password takes the password-less path, which loads only the certificate and
			// not its private key.
			return InstallCertificate(storeName, storeLocation, certificateFilename, null);
		}

		/// <summary>
		/// Grants the named Windows account full control over the file that holds the certificate's
		/// private key. Nothing happens when the key is not exposed as an RSACryptoServiceProvider,
		/// for example when the certificate has no private key.
		/// </summary>
		public static void AddAccessToCertificate(X509Certificate2 cert, string user)
		{
			// Add access right to private key
			RSACryptoServiceProvider csp = cert.PrivateKey as RSACryptoServiceProvider;

			if (csp != null)
			{
				// The unique container name is also the key file's name, so it is used both to
				// find the folder and to build the full file path.
				var fileName = FindKeyLocation(csp.CspKeyContainerInfo.UniqueKeyContainerName);
				FileInfo fi = new FileInfo(fileName + @"\" + csp.CspKeyContainerInfo.UniqueKeyContainerName);
				FileSecurity fSecurity = fi.GetAccessControl();
				// NTAccount takes the user name as given; the name is resolved only when the
				// access rule is applied to the file.
				NTAccount account = new NTAccount(user);
				fSecurity.AddAccessRule(new FileSystemAccessRule(account, FileSystemRights.FullControl, AccessControlType.Allow));
				fi.SetAccessControl(fSecurity);
			}
		}

		/// <summary>
		/// Returns the folder that holds the key file with the given name. The machine key folder
		/// under CommonApplicationData is searched first, then each subfolder of the roaming user's
		/// RSA folder, and the first folder containing the file wins.
		/// </summary>
		public static string FindKeyLocation(string keyFileName)
		{
			// Machine keys first
			var root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			var resultPath = root + @"\Microsoft\Crypto\RSA\MachineKeys";
			var res = Directory.GetFiles(resultPath, keyFileName);
			if (res.Length != 0)
			{
				return resultPath;
			}
			// then walk through the folders of the user keys
			var userRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			var userPath = userRoot + @"\Microsoft\Crypto\RSA\";
			// Only one level of subfolders is searched; key files are not looked for directly in
			// the RSA folder itself.
			var moreFolders = Directory.GetDirectories(userPath);
			if (moreFolders.Length != 0)
			{
				foreach (var f in moreFolders)
				{
					res = Directory.GetFiles(f, keyFileName);
					if (res.Length != 0)
					{
						return f;
					}
				}
			}
			// This text comes back in place of a folder path when no folder holds the key file.
			return "Private key exists but is not accessible";
		}

		/// <summary>
		/// Loads an XML file, validates it against the embedded schemas, and builds a
		/// DeclareSalaryRequest from four elements found anywhere in the document. Any element that
		/// is missing comes back as null through GetType.
		/// </summary>
		public static DeclareSalaryRequest DeclareSalaryRequestFromFile(String xmlFile)
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(xmlFile);
			// Validation runs with no handler, so a schema error throws here and stops the
			// deserialization that follows.
			ElmValidator.Validate(xml);

			return new DeclareSalaryRequest(
				GetType<RequestContextType>(xml),
				GetType<JobType>(xml),
				GetType<SubstitutionType>(xml),
				GetType<SalaryDeclarationType>(xml)
				);
		}

		/// <summary>
		/// Follows the same load, validate and extract steps as DeclareSalaryRequestFromFile, but
		/// reads only the request context and the domain identification.
		/// </summary>
		public static GetResultFromSynchronizeContractRequest GetResultFromSynchronizeContractRequestFromFile(String xmlFile)
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(xmlFile);
			ElmValidator.Validate(xml);
			return new GetResultFromSynchronizeContractRequest(
				GetType<RequestContextType>(xml),
				GetType<DomainIdentificationType>(xml)
				);
		}

		/// <summary>
		/// Parses a fault fragment from a string and fills a SalaryDeclarationFaultType from its
		/// FaultContext and FaultState elements. No schema validation is done, and either property
		/// stays null if its element is absent.
		/// </summary>
		public static SalaryDeclarationFaultType GetSalaryDeclarationFault(String xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			SalaryDeclarationFaultType fault = new SalaryDeclarationFaultType();

			FaultContextType faultContext = GetType<FaultContextType>(doc);
			FaultStateType faultState = GetType<FaultStateType>(doc);
			fault.FaultContext = faultContext;
			fault.FaultState = faultState;

			return fault;
		}

		/// <summary>
		/// Builds a ten-letter ID of uppercase ASCII letters. Each step maps NextDouble in [0,1) to
		/// 65..90; for example 0.5 gives floor(13 + 65) = 78, which is 'N'.
		/// </summary>
		public static string GetRandomRequestID()
		{
			StringBuilder builder = new StringBuilder();
			Random random = new Random();
			char ch;
			for (int i = 0; i < 10; i++)
			{
				ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
				builder.Append(ch);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns the given name unchanged.
		/// </summary>
		public static string GetUniqueFileName(String filename)
		{
			return filename;
		}

		/// <summary>
		/// Registers the prefixes that the XPath expressions in EncryptionUtils use: soapenv, wsse,
		/// ds, e for XML encryption, sdst and soapenc. The sdc and wsu prefixes are not registered,
		/// so queries using them would fail to resolve.
		/// </summary>
		public static XmlNamespaceManager GetXmlNamespaceManager(XmlDocument doc)
		{
			XmlNamespaceManager nsmanager = new XmlNamespaceManager(doc.NameTable);
			nsmanager.AddNamespace(PREFIX_WSSE, NS_WSSE);
			nsmanager.AddNamespace(PREFIX_SOAPENV, NS_SOAPENV);
			nsmanager.AddNamespace(PREFIX_DS, NS_DS);
			nsmanager.AddNamespace(PREFIX_SOAPENC, NS_SOAPENC);
			nsmanager.AddNamespace(PREFIX_XMLENC, NS_XMLENC);
			nsmanager.AddNamespace(PREFIX_SDST, NS_SDST);
			return nsmanager;
		}

		/// <summary>
		/// Deserializes the first element in the document whose name and namespace come from T's
		/// XmlRootAttribute. It returns default(T) when no such element exists, and throws
		/// ArgumentException when T carries no XmlRootAttribute.
		/// </summary>
		private static T GetType<T>(XmlDocument xmlDoc)
		{
			// Get the root element from the type T
			object[] attributes = typeof(T).GetCustomAttributes(typeof(XmlRootAttribute), true);

			// XmlRootAttribute cannot be applied more than once, so the array length is either 0
			// or 1.
			if (attributes.Length == 1)
			{
				XmlRootAttribute rootAttribute = (XmlRootAttribute)attributes[0];

				// Query the root element
				XmlNodeList nodeList = xmlDoc.GetElementsByTagName(rootAttribute.ElementName, rootAttribute.Namespace);

				if (nodeList.Count == 0) return default(T);
				// Only the first matching element is used, even when the document contains
				// several.
				StringReader sw = new StringReader(nodeList[0].OuterXml);

				// Deserialize
				XmlSerializer serializer = new XmlSerializer(typeof(T));
				return (T)serializer.Deserialize(sw);
			}
			// No root element found
			else throw new ArgumentException("You need to specify the attribute System.Xml.Serialization.XmlRootAttribute on the type " + typeof(T).Name);
		}

		/// <summary>
		/// Namespace URIs and their prefixes for the SOAP envelope, WS-Security, XML signature, XML
		/// encryption and the salary declaration schemas. The prefix for XML encryption is "e", and
		/// the XPath expressions in EncryptionUtils depend on that.
		/// </summary>
		public const String NS_DS = "http://www.w3.org/2000/09/xmldsig#";

		public const String NS_SDC = "http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer";

		public const String NS_SDST = "http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationServiceTypes";

		public const String NS_SOAP_MESSAGE_SECURITY = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0";

		public const String NS_SOAPENC = "http://schemas.xmlsoap.org/soap/encoding/";

		public const String NS_SOAPENV = "http://schemas.xmlsoap.org/soap/envelope/";

		public const String NS_WSSE = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

		public const String NS_WSU = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

		public const String NS_X509TokenProfile10 = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0";

		public const String NS_XMLENC = "http://www.w3.org/2001/04/xmlenc#";

		public const String PREFIX_DS = "ds";

		public const String PREFIX_SDC = "sdc";

		public const String PREFIX_SDST = "sdst";

		public const String PREFIX_SOAPENC = "soapenc";

		public const String PREFIX_SOAPENV = "soapenv";

		public const String PREFIX_WSSE = "wsse";

		public const String PREFIX_WSU = "wsu";

		public const String PREFIX_XMLENC = "e";
	}

	/// <summary>
	/// Validates whole XmlDocuments against one schema set that is shared by all callers and built
	/// once in the static constructor.
	/// </summary>
	public class ElmValidator
	{
		/// <summary>
		/// Reading the document to its end through a validating reader is what triggers validation.
		/// With a handler, errors and warnings are passed to it; without one, the first error
		/// throws XmlSchemaValidationException.
		/// </summary>
		public static void Validate(XmlDocument document, ValidationEventHandler handler)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.Schemas.Add(xmlSchemaSet);
			settings.ValidationType = ValidationType.Schema;
			if (handler != null)
			{
				settings.ValidationEventHandler += handler;
			}
			using (XmlReader reader = XmlReader.Create(new XmlNodeReader(document), settings))
			{
				while (reader.Read()) ;
			}
		}

		public static void Validate(XmlDocument document)
		{
			Validate(document, null);
		}

		/// <summary>
		/// Loads three embedded XSDs whose resource names start with the assembly's simple name. A
		/// missing resource makes the stream null, XmlTextReader then throws, and the type becomes
		/// unusable.
		/// </summary>
		static ElmValidator()
		{
			xmlSchemaSet = new XmlSchemaSet();
			var assy = Assembly.GetExecutingAssembly();
			var name = assy.GetName().Name;

			xmlSchemaSet.Add(XmlSchema.Read(new XmlTextReader(assy.GetManifestResourceStream(String.Format("{0}.Proxy.Sd20130514.SalaryDeclarationServiceTypes.xsd", name))), null));
			xmlSchemaSet.Add(XmlSchema.Read(new XmlTextReader(assy.GetManifestResourceStream(String.Format("{0}.Proxy.Sd20130514.SalaryDeclarationContainer.xsd", name))), null));
			xmlSchemaSet.Add(XmlSchema.Read(new XmlTextReader(assy.GetManifestResourceStream(String.Format("{0}.Proxy.Sd20130514.SalaryDeclaration.xsd", name))), null));
		}

		private static readonly XmlSchemaSet xmlSchemaSet;
	}

	// Serializable because Mono's WCF client proxy hands exceptions from the channel back to the
	// caller in serialized form.
	[Serializable]
	internal class OfflineException : Exception
	{
		/// <summary>
		/// The protected constructor below is what binary deserialization calls to rebuild the
		/// exception.
		/// </summary>
		public OfflineException(String s) : base(s) { }

		protected OfflineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// Configuration element that lets an endpoint behavior be declared in config with a required
	/// "level" attribute, which it turns into a ProtectionLevelBehavior.
	/// </summary>
	public class ProtectionLevelBehaviorElement : BehaviorExtensionElement
	{
		public override System.Type BehaviorType { get { return typeof(ProtectionLevelBehavior); } }

		[ConfigurationProperty("level")]
		public ProtectionLevel Level
		{
			get { return (ProtectionLevel)this["level"]; }
			set { this["level"] = value; }
		}

		protected override System.Configuration.ConfigurationPropertyCollection Properties
		{
			get
			{
				// The property collection is built lazily on first access and then reused for this
				// element instance.
				if (properties == null)
				{
					ConfigurationPropertyCollection props = new ConfigurationPropertyCollection();
					props.Add(new ConfigurationProperty("level", typeof(ProtectionLevel), null, ConfigurationPropertyOptions.IsRequired));
					properties = props;
				}

				return properties;
			}
		}

		protected override object CreateBehavior()
		{
			return new ProtectionLevelBehavior(Level);
		}

		private ConfigurationPropertyCollection properties;
	}

	/// <summary>
	/// Endpoint behavior that replaces whatever ChannelProtectionRequirements the binding would
	/// otherwise use with requirements derived from one ProtectionLevel. The other
	/// IEndpointBehavior members do nothing.
	/// </summary>
	public class ProtectionLevelBehavior : IEndpointBehavior
	{
		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
			// Removing first and adding back at the end leaves exactly one requirements object in
			// the collection.
			ChannelProtectionRequirements protectionRequirements = bindingParameters.Remove<ChannelProtectionRequirements>();

			// Always reset to remove from metadata
			protectionRequirements = new ChannelProtectionRequirements();

			MessagePartSpecification none = new MessagePartSpecification();
			// The true argument makes this specification cover the SOAP body; the empty one covers
			// no parts. "*" applies a part set to every action.
			MessagePartSpecification body = new MessagePartSpecification(true);

			// Incoming signature and encryption parts are empty at every level, so WCF demands no
			// protection on replies. Only the outgoing body signature depends on the level; any
			// level not listed leaves the requirements empty.
			switch (level)
			{
				case ProtectionLevel.None:
					protectionRequirements.OutgoingSignatureParts.AddParts(none, "*");
					protectionRequirements.IncomingSignatureParts.AddParts(none, "*");
					protectionRequirements.OutgoingEncryptionParts.AddParts(none, "*");
					protectionRequirements.IncomingEncryptionParts.AddParts(none, "*");
					break;

				case ProtectionLevel.Sign:
					protectionRequirements.OutgoingSignatureParts.AddParts(body, "*");  // sign only
					protectionRequirements.IncomingSignatureParts.AddParts(none, "*");  // don't verify incoming sigs
					protectionRequirements.OutgoingEncryptionParts.AddParts(none, "*");
					protectionRequirements.IncomingEncryptionParts.AddParts(none, "*");
					break;

				case ProtectionLevel.EncryptAndSign:
					protectionRequirements.OutgoingSignatureParts.AddParts(body, "*");
					protectionRequirements.IncomingSignatureParts.AddParts(none, "*");
					protectionRequirements.OutgoingEncryptionParts.AddParts(none, "*");
					protectionRequirements.IncomingEncryptionParts.AddParts(none, "*");
					break;
			}

			// Add the modified values back:
			bindingParameters.Add(protectionRequirements);
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

		public void Validate(ServiceEndpoint endpoint) { }

		internal ProtectionLevelBehavior(ProtectionLevel level) { this.level = level; }

		private readonly ProtectionLevel level;
	}
}

namespace QuaroLor.Brirelio.Elm.Transmitter4.SecurityExtended
{
    /// <summary>
    /// SignedXml that resolves a reference ID to an element through any attribute whose local name
    /// is "Id", whatever its namespace, for example wsu:Id, whenever the base lookup finds nothing.
    /// </summary>
    internal class CustomIdSignedXml : SignedXml
    {
        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            // default behaviour first
            XmlElement elem = base.GetIdElement(doc, id);
            if (elem != null)
                return elem;

            foreach (string idAttr in idAttrs)
            {
                // The XPath matches the first element in document order that has such an attribute
                // equal to id; the id is placed into the expression as given.
                elem =
                    doc.SelectSingleNode("//*[@*[local-name()='" + idAttr + "']=\"" + id + "\"]")
                        as XmlElement;
                if (elem != null)
                    break;
            }
            return elem;
        }

        public CustomIdSignedXml(XmlDocument doc) : base (doc) { }
        private static readonly string[] idAttrs = new[] { "Id" };
    }


	/// <summary>
	/// EncryptedXml that can also decrypt an EncryptedKey using a caller-supplied list of
	/// certificates, and keeps its own reference to the document for resolving retrieval-method
	/// URIs.
	/// </summary>
	public class EncryptedXmlExt : EncryptedXml
	{
		public EncryptedXmlExt(XmlDocument doc) : base(doc) { m_document = doc; }

		/// <summary>
		/// Walks the KeyInfo clauses of the encrypted key in order and returns the decrypted key
		/// bytes from the first clause that can be handled. It returns null when KeyInfo is missing
		/// or no clause yields a key, and throws ArgumentNullException when encryptedKey is null.
		/// </summary>
		public byte[] DecryptEncryptedKeyFromKnownCertificates(EncryptedKey encryptedKey, X509Certificate2Collection knownCertificate2Collection)
		{
			if (encryptedKey == null)
			{
				throw new ArgumentNullException("encryptedKey");
			}
			EncryptedKey key = null;
			bool useOAEP = false;
			if (encryptedKey.KeyInfo != null)
			{
				foreach (KeyInfoClause clause in encryptedKey.KeyInfo)
				{
					// Look for a key name supplied by the X509KeyIdentifier
					KeyInfoName kin = clause as KeyInfoName;
					if (kin != null)
					{
						string keyName = kin.Value;
						// Maps a key name to either a symmetric algorithm or an RSA key; the type
						// of the value decides which unwrapping is used.
						object key_or_algo = m_keyNameMapping[keyName];

						if (key_or_algo != null)
						{
							if (key_or_algo is SymmetricAlgorithm)
							{
								return DecryptKey(encryptedKey.CipherData.CipherValue, (SymmetricAlgorithm)key_or_algo);
							}
							else
							{
								// RSA-OAEP padding is used only when the key algorithm is exactly
								// the OAEP URL; any other algorithm, or none, falls back to PKCS#1
								// v1.5.
								useOAEP = (encryptedKey.EncryptionMethod != null) && (encryptedKey.EncryptionMethod.KeyAlgorithm == XmlEncRSAOAEPUrl);
								return DecryptKey(encryptedKey.CipherData.CipherValue, (RSA)key_or_algo, useOAEP);
							}
						}
						// A named key that is not in the mapping ends the clause walk, so later
						// clauses are not tried.
						break;
					}

					// Look for an X509 key relative to one of the ones specified
					KeyInfoX509Data kix = clause as KeyInfoX509Data;
					if (kix != null)
					{
						// The certificate is picked only because it exposes an RSA private key;
						// what the X509Data clause contains is not compared. The first such
						// certificate is used, and if none qualifies the walk ends.
						foreach (X509Certificate2 certificate in knownCertificate2Collection)
						{
							RSA privateKey = certificate.PrivateKey as RSA;
							if (privateKey != null)
							{
								useOAEP = (encryptedKey.EncryptionMethod != null) &&
											(encryptedKey.EncryptionMethod.KeyAlgorithm == XmlEncRSAOAEPUrl);
								return DecryptKey(encryptedKey.CipherData.CipherValue, privateKey, useOAEP);
							}
						}
						break;
					}

					KeyInfoRetrievalMethod kir = clause as KeyInfoRetrievalMethod;
					// A retrieval method can only point to another encrypted key
					if (kir != null)
					{
						string idref = SecurityUtils.ExtractIdFromLocalUri(kir.Uri);
						key = new EncryptedKey();
						// Loads the element that the retrieval URI refers to, resolved through
						// SecurityUtils.ExtractIdFromLocalUri and GetIdElement, as another
						// EncryptedKey, which is then decrypted recursively through the base
						// class.
						key.LoadXml(GetIdElement(m_document, idref));
						try
						{
							// The depth counter goes up before the limit check and always comes
							// back down in finally, so a failed nested decryption does not leave
							// it raised.
							m_xmlDsigSearchDepthCounter++;
							if (IsOverXmlDsigRecursionLimit())
							{
								throw new XmlException();
							}
							// this throws an exception if the kek is not found
							return DecryptEncryptedKey(key);
						}
						finally
						{
							m_xmlDsigSearchDepthCounter--;
						}
					}

					KeyInfoEncryptedKey kiek = clause as KeyInfoEncryptedKey;

					if (kiek != null)
					{
						// The nested encrypted key is decrypted to get a key-encryption key. This
						// outer key is then unwrapped with the symmetric algorithm named by its
						// own KeyAlgorithm URI.
						key = kiek.EncryptedKey;
						byte[] kek = DecryptEncryptedKey(key);
						if (kek != null)
						{
							var symAlgo = (SymmetricAlgorithm)CryptoConfig.CreateFromName(encryptedKey.EncryptionMethod.KeyAlgorithm);
							symAlgo.Key = kek;
							return DecryptKey(encryptedKey.CipherData.CipherValue, symAlgo);
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Are we over our defined recursion limit?
		/// </summary>
		/// <returns>bool</returns>
		private bool IsOverXmlDsigRecursionLimit()
		{
			// True once the current nesting depth goes past m_xmlDsigSearchDepth.
			return m_xmlDsigSearchDepthCounter > m_xmlDsigSearchDepth;
		}

		private XmlDocument m_document;

		private Hashtable m_keyNameMapping;

		// An int indicating how deep we are while recursively decrypting an EncryptedKey
		// We want to guard against circular Encrypted key lists
		private int m_xmlDsigSearchDepth = 0;
		private int m_xmlDsigSearchDepthCounter = 0;
	}

	/// <summary>
	/// Applies XML encryption to outgoing SOAP envelopes and removes it from incoming ones, working
	/// in place on the XmlDocument and its WS-Security header.
	/// </summary>
	internal class EncryptionUtils
	{
		/// <summary>
		/// Asymmetric encryption of the body
		/// </summary>
		/// <param name="Doc">XmlDocument</param>
		/// <param name="cert">Certificate for encryption</param>
		/// <param name="securityHeaderXmlElement"></param>
		public static void EncryptXml(XmlDocument Doc, X509Certificate2 cert, XmlElement securityHeaderXmlElement)
		{
			// Set the mustUnderstand flag in header to 1 (true)
			var mustUnderstandAttribute = Doc.CreateAttribute("s", "mustUnderstand", ElmUtils.NS_SOAPENV);
			mustUnderstandAttribute.Value = "1";
			securityHeaderXmlElement.Attributes.Append(mustUnderstandAttribute);

			// The same ID is placed on EncryptedData and in the EncryptedKey's DataReference,
			// which is how a receiver links the wrapped key to the encrypted body.
			String encryptedDataId = "ED-" + Guid.NewGuid();

			// Get the body of the document to encrypt
			XmlNodeList list = Doc.DocumentElement.GetElementsByTagName("Body", ElmUtils.NS_SOAPENV);
			XmlElement dataElement = (XmlElement)list[0];

			// Setup the symmetric encryption of the body (aes-256-cbc)
			AesManaged key = new AesManaged();
			key.KeySize = 256;
			key.Mode = CipherMode.CBC;
			EncryptedXml eXml = new EncryptedXml(Doc);

			// Encrypt the body element and replace the body with the encrypted version
			byte[] encryptedBody = eXml.EncryptData(dataElement, key, true);

			EncryptedData edElement = new EncryptedData();
			edElement.Id = encryptedDataId;
			edElement.Type = "http://www.w3.org/2001/04/xmlenc#Content"; // Encrypts the content of the element.
			edElement.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc");
			edElement.CipherData.CipherValue = encryptedBody;

            // Asymmetric encryption of the key used to encrypt the body
            // Create the EncryptedKey element with the encrypted AES key;
            // Use the RSA public key of the certificate to encrypt and use oaep padding
            EncryptedKey sessionKeyEncryptedKey = new EncryptedKey();
            byte[] encryptedSessionKey = EncryptedXml.EncryptKey(key.Key, (RSA)((RSACryptoServiceProvider)cert.PublicKey.Key), true);
            sessionKeyEncryptedKey.CipherData = new CipherData(encryptedSessionKey);
            sessionKeyEncryptedKey.EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p");

            //Create the KeyInfo element of EncryptedKey with the SecurityTokenReference element with a reference to the public key BST;
            sessionKeyEncryptedKey.KeyInfo = new KeyInfo();
            KeyInfoNode node = new KeyInfoNode(CreateSecurityTokenReference(Doc, cert));
            sessionKeyEncryptedKey.KeyInfo.AddClause(node);
            DataReference dataReference = new DataReference(encryptedDataId);
            sessionKeyEncryptedKey.ReferenceList.Add(dataReference);

			XmlNode ek = Doc.ImportNode(sessionKeyEncryptedKey.GetXml(), true);
			// PrependChild places the EncryptedKey before any existing header children, such as a
			// signature.
			securityHeaderXmlElement.PrependChild(ek);

			// Replacing the content is done last, after the key has been wrapped and the header
			// updated; dataElement must still refer to the live Body at this point.
			EncryptedXml.ReplaceElement(dataElement, edElement, true);
		}

		/// <summary>
		/// Decrypt the body of the soap message
		/// </summary>
		/// <param name="doc">XmlDocument</param>
        /// <param name="protectionLevel">ProtectionLevel</param>
        /// <param name="clientCertificate">Cert des client</param>        
        /// <param name="nsmanager"></param>
		public static bool Decrypt(XmlDocument doc, ProtectionLevel protectionLevel, X509Certificate2 clientCertificate, XmlNamespaceManager nsmanager)
		{
			XmlNode encryptedkey_node = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/e:EncryptedKey", nsmanager);

			if (encryptedkey_node != null)
			{
				// Workaround Begin
				// Manuelle Manipulation der Antwortnachricht bzgl.
				// Loeschung der SecurityTokenReference
				// und Umhaengung des dort unterhalb von ds:X509Data liegenden
				// X509-Zertifikats
				var x509data_node = encryptedkey_node.SelectSingleNode(".//ds:X509Data", nsmanager);
				// The two ParentNode steps climb from X509Data past the SecurityTokenReference to
				// the KeyInfo. Clearing it and putting X509Data directly under it lets KeyInfo
				// loading produce a KeyInfoX509Data clause, which
				// DecryptEncryptedKeyFromKnownCertificates knows how to handle.
				var security_node = x509data_node.ParentNode.ParentNode;
				security_node.RemoveAll();
				security_node.AppendChild(x509data_node);
				// Workaround End

				XmlNode encrypteddata_node = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Body/e:EncryptedData", nsmanager);
				if (encrypteddata_node != null)
				{
					// Manually read in the EncryptedKey element
					EncryptedKey symKeyDec = new EncryptedKey();
					symKeyDec.LoadXml((XmlElement)encryptedkey_node);

					EncryptedXmlExt eXmlRec = new EncryptedXmlExt(doc);
					byte[] symKey = eXmlRec.DecryptEncryptedKey(symKeyDec);

					// A null result means the base lookup could not resolve a key; the client
					// certificate is then tried as the only known certificate.
					if (symKey == null)
					{
						// Fall back to the private key of the known client certificate.
						X509Certificate2Collection coll = new X509Certificate2Collection(clientCertificate);

						symKey = eXmlRec.DecryptEncryptedKeyFromKnownCertificates(symKeyDec, coll);

						if (symKey == null)
							throw new MessageSecurityException("Certificate key for decryption not found!");
					}

					EncryptedData edElem = new EncryptedData();
					edElem.LoadXml((XmlElement)encrypteddata_node);
					string edElemKeyAlgorithm = edElem.EncryptionMethod.KeyAlgorithm;
					SymmetricAlgorithm symmAlgo = null;
					// The cipher is picked by substring of the algorithm URI, for example
					// "...xmlenc#aes256-cbc" contains "aes" and selects AES. The key size follows
					// from the length of the unwrapped key.
					if (edElemKeyAlgorithm.Contains("aes"))
					{
						symmAlgo = SymmetricAlgorithm.Create("AES");
					}
					else if (edElemKeyAlgorithm.Contains("tripledes"))
					{
						symmAlgo = SymmetricAlgorithm.Create("TripleDES");
					}
					else
					{
						throw new Exception("Illegal encryption algorithm");
					}
					symmAlgo.Key = symKey;
					byte[] decryptedData = eXmlRec.DecryptData(edElem, symmAlgo);
					// ReplaceData swaps the EncryptedData element for the decrypted content, so
					// the Body again holds plain XML.
					eXmlRec.ReplaceData((XmlElement)encrypteddata_node, decryptedData);
				}
				XmlNode security_node_tmp = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security", nsmanager);
				// The EncryptedKey and any ReferenceList are removed so the header no longer
				// refers to encrypted data that is now gone.
				security_node_tmp.RemoveChild(encryptedkey_node);

				XmlNode reflist_node = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/e:ReferenceList", nsmanager);
				if (reflist_node != null)
				{
					security_node_tmp.RemoveChild(reflist_node);
				}
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Throws when a reply carries a salary declaration fault without a signature, or when
		/// encryption was required but the reply was neither encrypted nor a fault. Otherwise it
		/// returns quietly.
		/// </summary>
		public static void testSOAPfault(XmlDocument doc, ProtectionLevel protectionLevel, bool hasEncryption, XmlNamespaceManager nsmanager)
		{
			XmlNode signatureToken = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/ds:Signature", nsmanager);
			// The detail step has no prefix, so it matches only a detail element with no
			// namespace, as SOAP 1.1 faults use.
			XmlNode soapBodyfaultSalaryDecl = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Body/soapenv:Fault/detail/sdst:SalaryDeclarationFault", nsmanager);
			// Case: No sign in body and fault is found -> it could be that this is an MessageSignatureFault to indicating 
			//  that an error occured in genrating a signature token!
			if (soapBodyfaultSalaryDecl != null && signatureToken == null)
			{
				SalaryDeclarationFaultType sdf = ElmUtils.GetSalaryDeclarationFault(soapBodyfaultSalaryDecl.OuterXml);
				FaultException<SalaryDeclarationFaultType> fault = new FaultException<SalaryDeclarationFaultType>(sdf);
				throw fault;
			}
			// hasEncryption is expected to be the result of Decrypt, so false means no
			// EncryptedKey was found in the header.
			if (!hasEncryption && soapBodyfaultSalaryDecl == null && protectionLevel == ProtectionLevel.EncryptAndSign)
			{
				// we had no EncyptedData element in soapBody -> encryption has to be there!
				throw new MessageSecurityException("Der erforderliche Nachrichtenteil \"Body\", \"http://schemas.xmlsoap.org/soap/envelope/\" war nicht verschlüsselt.");
			}
		}


		/// <summary>
		/// Builds a wsse:SecurityTokenReference whose KeyIdentifier holds the certificate's subject
		/// key identifier in Base64. When the certificate has no SKI extension, the identifier is
		/// computed from its public key.
		/// </summary>
		static XmlElement CreateSecurityTokenReference(XmlDocument doc, X509Certificate2 cert)
		{
			XmlElement tokenRefElement = doc.CreateElement("wsse", "SecurityTokenReference", ElmUtils.NS_WSSE);

			XmlElement tokenRefKeyIdentifier = doc.CreateElement("wsse", "KeyIdentifier", ElmUtils.NS_WSSE);
			tokenRefElement.AppendChild(tokenRefKeyIdentifier);

			// ValueType and EncodingType are created as attributes with no namespace.
			XmlAttribute tokenRefValueType = doc.CreateAttribute("ValueType");
			tokenRefValueType.Value = ElmUtils.NS_X509TokenProfile10 + "#X509SubjectKeyIdentifier";
			tokenRefKeyIdentifier.Attributes.Append(tokenRefValueType);
			XmlAttribute tokenRefEncodingType = doc.CreateAttribute("EncodingType");
			tokenRefEncodingType.Value = ElmUtils.NS_SOAP_MESSAGE_SECURITY + "#Base64Binary";
			tokenRefKeyIdentifier.Attributes.Append(tokenRefEncodingType);

			X509SubjectKeyIdentifierExtension x509SKIExt = (X509SubjectKeyIdentifierExtension)cert.Extensions[SKI_OID];

			if (x509SKIExt == null)
			{
				x509SKIExt = new X509SubjectKeyIdentifierExtension(cert.PublicKey, false);
			}

			// RawData is the DER OCTET STRING with a tag byte and a length byte in front. Skipping
			// two bytes leaves the identifier itself, for example 22 bytes becoming the 20-byte
			// SHA-1 value; this holds only for identifiers shorter than 128 bytes.
			byte[] x509SKIValue = x509SKIExt.RawData.Skip(2).ToArray();
			XmlText keyIdTextNode = doc.CreateTextNode(Convert.ToBase64String(x509SKIValue));
			tokenRefKeyIdentifier.AppendChild(keyIdTextNode);

			return tokenRefElement;
		}

		private const String SKI_OID = "2.5.29.14";
	}

	/// <summary>
	/// Looks up strings from the "system.security" resources embedded in this assembly.
	/// </summary>
	public static class SecurityResources
	{
		internal static string GetResourceString(String key)
		{
			// The manager is created lazily. Two threads may each create one, and the last one
			// written is kept; volatile makes that write visible to other threads.
			if (s_resMgr == null)
			{
				s_resMgr = new ResourceManager("system.security", typeof(SecurityResources).Assembly);
			}
			// A null culture means the current UI culture is used; a key that is not present
			// yields null.
			return s_resMgr.GetString(key, null);
		}

		private static volatile ResourceManager s_resMgr;
	}
}
