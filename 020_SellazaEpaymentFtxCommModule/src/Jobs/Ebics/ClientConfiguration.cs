/*
 * Keeps the EBICS client configuration of one bank contract in memory as a DataSetClientConfig and
 * stores it as XML through the owning EbicsStandardob job. LoadConfigData is the entry point. It
 * either restores the set from the job's stored XML, replaces the institute entry and reloads the
 * three own key pairs, or starts a new set with fresh key pairs and saves it. Later changes (order
 * counters, init state, certificates, accepted bank keys, institute data) change the in-memory set
 * and then call SaveConfigData, which serializes the whole set and hands it back to the job. Most
 * readers take the first institute entry as the active contract and look up the bank's public keys
 * by its host ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
	/// <summary>
	/// Konfigurationsdaten
	/// </summary>
	public class ClientConfiguration
	{
		/// <summary>
		/// Signature version written both into the H3K order data and into the user signature
		/// document, so the two stay consistent.
		/// </summary>
		private const string SignatureVersion = "A005";
		/// <summary>
		/// Namespace of the XML Signature standard, used for the ds-prefixed certificate elements
		/// in the H3K order data.
		/// </summary>
		private readonly string xmlnsDs = "http://www.w3.org/2000/09/xmldsig#";

		private AESManager _aesManager;
		private DataSetClientConfig _dataSetClientConfig;

		public DataSetClientConfig DataSetClientConfig
		{
			get { return _dataSetClientConfig; }
		}

		//Meine aktuellen RSA-Schlüssel
		public KeyHandling KeysIni;
		/// <summary>
		/// These key holders, with KeysIni above, are public fields rather than properties because
		/// LoadMyRsaKeys passes them by ref to LoadOneKey. CreateMyRsaKeys or LoadMyRsaKeys sets
		/// them, and they stay null until one of those runs.
		/// </summary>
		public KeyHandling KeysHiaAuth;
		public KeyHandling KeysHiaCryp;

		/// <summary>
		/// The owning job supplies the platform crypto manager, logging, the stored XML and the
		/// save target.
		/// </summary>
		private readonly EbicsStandardob ebicsJob;

		public ClientConfiguration(EbicsStandardob ebicsJob)
		{
			this.ebicsJob = ebicsJob;
			_aesManager = new AESManager(ebicsJob.FtxSpecificPlatform.CryptoManager);
		}

		/// <summary>
		/// On failure the exception is logged as fatal through the job's log manager and an empty
		/// string is returned instead of rethrowing, so SaveConfigData then passes on empty XML.
		/// </summary>
		private async Task<string> Serialize(DataSetClientConfig dataSetClientConfig)
		{
			string xml = string.Empty;
			ExceptionDispatchInfo capturedException = null;
			try
			{
				xml = XmlUtil.Serialize(dataSetClientConfig);
			}
			catch (Exception ex)
			{
				capturedException = ExceptionDispatchInfo.Capture(ex);
			}

			// The exception is captured inside the catch, so the asynchronous logging call runs
			// after the try/catch.
			if (capturedException != null && capturedException.SourceException != null)
				await ebicsJob.FtxLogManager.FatalExceptionTask(ebicsJob.FtxLogType, capturedException.SourceException, "Not possible to serialize DataSetClientConfig!");

			return xml;
		}


		/// <summary>
		/// Counterpart of Serialize: after logging a fatal entry it returns null when the XML
		/// cannot be read, so callers must be ready for a null set.
		/// </summary>
		private async Task<DataSetClientConfig> Deserialize(string xml)
		{
			DataSetClientConfig dscc = null;

			ExceptionDispatchInfo capturedException = null;
			try
			{
				dscc = XmlUtil.Deserialize<DataSetClientConfig>(xml, string.Empty, "http://tempuri.org/DataSetClientConfig.xsd");
			}
			catch (Exception ex)
			{
				capturedException = ExceptionDispatchInfo.Capture(ex);
			}

			if (capturedException != null && capturedException.SourceException != null)
				await ebicsJob.FtxLogManager.FatalExceptionTask(ebicsJob.FtxLogType, capturedException.SourceException, "Not possible to deserialize xml!");

			return dscc;
		}

		/// <summary>
		/// Beim ersten Setup des Clients wird diese Methode benötigt, nach dem manuellen Abgleich der Daten mit der Bank.
		/// </summary>
		internal async System.Threading.Tasks.Task LoadConfigData(string bic, string name, string ort, string protokoll, int port, string dns, string path,
																  string hostId, string partnerId, string userId, int initState, string ebicsVersion, bool useCertsAsKeys, 
																  bool bankKeysAccepted)
		{
			// The job's stored configuration XML; empty or whitespace means no configuration
			// exists yet.
			string xml = ebicsJob.GetPrivateKeys();

			//Aktuelle Institute lesen
			if (!string.IsNullOrWhiteSpace(xml))
			{
				// The restored set replaces any set already held by this instance.
				_dataSetClientConfig = await Deserialize(xml);

				//Sollte die neue Bank dabei sein, werden ihre Daten auf Vorrat gespeichert.
				ImportBank(bic, name, ort, protokoll, port, dns, path, hostId, partnerId, userId, initState, ebicsVersion, useCertsAsKeys);

				//Eigene Schlüssel laden
				LoadMyRsaKeys();

				//Sollten die Bankschlüssel des Instituts akzeptiert werden, z.B. wenn man im INI-Brief TIP bestätigt hat
				if (bankKeysAccepted)
					await AcceptKeyTask();
			}
			else
			{
				//Neuer Kunde, evtl. Reset im Kernel
				_dataSetClientConfig = new DataSetClientConfig();
				// A new set gets three fresh key pairs and is saved at once; no institute entry is
				// added on this path.
				CreateMyRsaKeys();
				await SaveConfigData();
			}

			// Runs on both paths, after the own keys exist.
			await ebicsJob.SaveInitLetterIfMissing(this);
		}

		/// <summary>
		/// Loads the three own key pairs in a fixed order. An exception from any load ends the
		/// sequence quietly, so that key and those after it keep their previous values (null on a
		/// fresh instance).
		/// </summary>
		private void LoadMyRsaKeys()
		{
			//Schlüsselpaare holen
			try
			{
				LoadOneKey(ref KeysIni, "{RSA@INI}");
				LoadOneKey(ref KeysHiaAuth, "{RSA@HIA_AUTH}");
				LoadOneKey(ref KeysHiaCryp, "{RSA@HIA_CRAPT}");
			}
			catch (Exception)
			{ }

		}


		/// <summary>
		/// Fills oneKey from the first institute entry's setting. When UseCertsAsKeys is null or
		/// false, the blob comes from the DataTableMyKeys row whose Id equals selectId. Otherwise
		/// selectId picks the sign, auth or crypt certificate id, and the blob comes from the
		/// DataTableMyCerts row with that id. With duplicate rows the first match is used; no
		/// match, no institute or an unknown selectId throws, and oneKey is assigned only after the
		/// lookup succeeds.
		/// </summary>
		private void LoadOneKey(ref KeyHandling oneKey, string selectId)
		{
			string[] privDataRawSelect = null;

			if (_dataSetClientConfig == null || _dataSetClientConfig.DataTableInstitute == null ||
													_dataSetClientConfig.DataTableInstitute.Count == 0)
			{
				throw new Exception("No entry in 'DataTableInstitute' found.");
			}

			DataTableInstitute bank = _dataSetClientConfig.DataTableInstitute[0];
			if (!bank.UseCertsAsKeys.HasValue || !bank.UseCertsAsKeys.Value)
			{
				// Key-table mode: Bazooga holds the Base64 key blob written by CreateMyRsaKeys.
				privDataRawSelect = _dataSetClientConfig.DataTableMyKeys.Where(k => k.Id == selectId).Select(k => k.Bazooga).ToArray();
				if (privDataRawSelect.Length < 1)
					throw new Exception(string.Format("Cannot load '{0}' from config dataset.", selectId));
			}
			else
			{
				string guid = string.Empty;
				switch (selectId)
				{
					case "{RSA@INI}":
						guid = bank.MySignCertId;
						break;
					case "{RSA@HIA_AUTH}":
						guid = bank.MyAuthCertId;
						break;
					case "{RSA@HIA_CRAPT}":
						guid = bank.MyCryptCertId;
						break;
					default:
						throw new Exception(string.Format("Cannot LoadOneKey: unknown selectId '{0}'", selectId));
				}

				// Certificate mode: Bazooga here is the value SaveCertRecord stored from the
				// certificate.
				privDataRawSelect = _dataSetClientConfig.DataTableMyCerts.Where(c => c.Id == guid).Select(c => c.Bazooga).ToArray();
				if (privDataRawSelect.Length < 1)
					throw new Exception(string.Format("Cannot load '{0}' from config dataset.", selectId));
			}

			// A new KeyHandling is built for every load, so the ref field is replaced rather than
			// updated.
			oneKey = new KeyHandling(ebicsJob.FtxSpecificPlatform.CryptoManager);
			oneKey.LoadKeyFromBlob(privDataRawSelect[0]);
		}


		#region Config xml file handling

		/// <summary>
		/// Während des INI-Setup wird ein Client am Bank angelegt, dabei wird seine BIC als Schlüssel benutzt.
		/// </summary>
		private void ImportBank(string bic, string name, string ort, string protokoll, int port, string dns, string path,
																  string hostId, string partnerId, string userId, int initState, string ebicsVersion, bool useCertsAsKeys)
		{
			// Only the first existing entry is consulted; its certificate ids survive, and
			// everything else in the institute list is discarded.
			DataTableInstitute previous = (_dataSetClientConfig.DataTableInstitute != null && _dataSetClientConfig.DataTableInstitute.Count > 0) ? _dataSetClientConfig.DataTableInstitute[0] : null;
			// The list is replaced, so after import the set holds exactly one institute and index
			// 0 is the imported bank.
			_dataSetClientConfig.DataTableInstitute = new List<DataTableInstitute>();

			DataTableInstitute institute = new DataTableInstitute();

			institute.BIC = bic;
			institute.Name = name;
			institute.Ort = ort;
			institute.Protokoll = protokoll;
			institute.Port = port;
			institute.DNS = dns;
			institute.Path = path;
			institute.HostID = hostId;
			institute.PartnerID = partnerId;
			institute.UserID = userId;
			institute.InitState = initState;
			institute.EbicsVersion = ebicsVersion;
			institute.UseCertsAsKeys = useCertsAsKeys;
			// Certificate ids are taken over from the previous entry; SaveInitstate fills them in
			// when certificates are installed.
			institute.MyAuthCertId = previous != null ? previous.MyAuthCertId : null;
			institute.MyCryptCertId = previous != null ? previous.MyCryptCertId : null;
			institute.MySignCertId = previous != null ? previous.MySignCertId : null;

			_dataSetClientConfig.DataTableInstitute.Add(institute);
		}

		/// <summary>
		/// MIt Datum 03.01.2012 wird ein neues Schlüsselpaar angelegt.
		/// Die öffentliche Schlüssel wird der Bank unmittelbar nach dem INI-Request übermittelt.
		/// Die 'PWD' des Auftrags gibt als aktueller Schlüsselkeller an, dass es sich dabei um eine 2048RSA Schlüssel handelt.
		/// </summary>
		private void CreateMyRsaKeys()
		{
			// Each KeyHandling is freshly constructed and its blob exported below. The Ids must
			// match those LoadOneKey searches for, or the keys cannot be reloaded.
			KeysIni = new KeyHandling(ebicsJob.FtxSpecificPlatform.CryptoManager);
			KeysHiaAuth = new KeyHandling(ebicsJob.FtxSpecificPlatform.CryptoManager);
			KeysHiaCryp = new KeyHandling(ebicsJob.FtxSpecificPlatform.CryptoManager);

			DataTableMyKeys dtmk = new DataTableMyKeys();
			dtmk.Id = "{RSA@INI}";
			dtmk.Bazooga = Convert.ToBase64String(KeysIni.GetKeyBlob());
			_dataSetClientConfig.DataTableMyKeys.Add(dtmk);

			dtmk = new DataTableMyKeys();
			dtmk.Id = "{RSA@HIA_AUTH}";
			dtmk.Bazooga = Convert.ToBase64String(KeysHiaAuth.GetKeyBlob());
			_dataSetClientConfig.DataTableMyKeys.Add(dtmk);

			dtmk = new DataTableMyKeys();
			dtmk.Id = "{RSA@HIA_CRAPT}";
			dtmk.Bazooga = Convert.ToBase64String(KeysHiaCryp.GetKeyBlob());
			_dataSetClientConfig.DataTableMyKeys.Add(dtmk);
		}


		/// <summary>
		/// Serializes the entire in-memory set and passes the XML to the job's
		/// OnErrorWhileSendingEbicsPhase, the only storing step shown here. Each method that
		/// changes the set and saves ends with this call.
		/// </summary>
		public async Task SaveConfigData()
		{
			string xml = string.Empty;
			xml = await Serialize(_dataSetClientConfig);
			await ebicsJob.OnErrorWhileSendingEbicsPhase(xml);
		}
		#endregion

		/// <summary>
		/// Increments a stored counter per host ID, partner ID and order type, saves the set, then
		/// encodes the counter as four base-36 characters from poolStr, letters first. The first
		/// call for a combination creates a row with LastID 1, giving "AAAB". Only the four lowest
		/// base-36 digits are kept, so values from 36^4 = 1679616 on repeat earlier IDs.
		/// </summary>
		public async Task<string> GetNextOrderID(string hostid, string partnerid, string orderType)
		{
			int value = 0;
			string poolStr = @"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			string result = String.Empty;

			// With duplicate rows only the first one is incremented.
			DataTableOrderId[] orders = _dataSetClientConfig.DataTableOrderId.Where(oid => oid.HostID == hostid && oid.PartnerID == partnerid && oid.OrderType == orderType).ToArray();


			if (orders.Length < 1)
			{
				++value;
				DataTableOrderId dtOrderId = new DataTableOrderId();
				dtOrderId.HostID = hostid;
				dtOrderId.PartnerID = partnerid;
				dtOrderId.OrderType = orderType;
				dtOrderId.LastID = value;
				_dataSetClientConfig.DataTableOrderId.Add(dtOrderId);
			}
			else
			{
				orders[0].LastID++;
				value = orders[0].LastID;
			}

			// The incremented counter is saved before the ID is built and returned to the caller.
			await SaveConfigData();

			// Example: value 37 has base-36 digits 1 and 1, so the loop produces "B", "BB", "ABB"
			// and then "AABB".
			for (int i = 0; i < 4; i++)
			{
				int wert = value % 36;
				result = result.Insert(0, poolStr.Substring(wert, 1));
				value = value / 36;
			}
			return result;
		}

		//Speichert die öffentlichen Schlüssel der Bank an
		public void GetBancsPublicKeys(string hostID,
			out string modulusAuthB64,
			out string exponentAuthB64,
			out string versionAuth,
			out string modulusCryptB64,
			out string exponentCryptB64,
			out string versionCrypt)
		{
			// Only keys marked Accepted count; the first match wins, and an exception is thrown
			// when none is found for the host ID.
			DataTablePartnerKeys[] partners = _dataSetClientConfig.DataTablePartnerKeys.Where(k => k.HostID == hostID && k.Accepted).ToArray();
			if (partners.Length == 0)
				throw new Exception(string.Format("No keys found (HostID: {0})", hostID));

			DataTablePartnerKeys partner = partners[0];
			modulusAuthB64 = partner.ModulusAuthB64;
			exponentAuthB64 = partner.ExponentAuthB64;
			versionAuth = partner.VersionAuth;

			modulusCryptB64 = partner.ModulusCryptB64;
			exponentCryptB64 = partner.ExponentCryptB64;
			versionCrypt = partner.VersionCrypt;
		}



		/// <summary>
		/// Adds or updates the institute matched by BIC and saves. New entries start with InitState
		/// 0, key mode and no certificate ids, and they are appended to the end of the list, while
		/// other methods read index 0. Connection fields are trimmed and DNS is lower-cased. The
		/// method is async void, so callers cannot await the save.
		/// </summary>
		internal async void SaveDataTableInstitute(string bic, string protocol, string dns, string path, int port,
													string hostId, string partnerId, string userid, string bankName, string bankOrt,
													string ebicsVersion)
		{
			DataTableInstitute[] institutes = _dataSetClientConfig.DataTableInstitute.Where(i => i.BIC == bic).ToArray();
			DataTableInstitute institute = null;

			bool addTable = false;
			if (institutes.Length == 0)
			{
				addTable = true;
				institute = new DataTableInstitute();
				institute.BIC = bic;
				institute.InitState = 0;
				institute.UseCertsAsKeys = false;
				institute.MyAuthCertId = null;
				institute.MyCryptCertId = null;
				institute.MySignCertId = null;
			}
			else
			{
				institute = institutes[0];
			}
			institute.Protokoll = protocol;
			institute.Port = port;
			institute.DNS = dns.ToLower().Trim();
			institute.Path = path.Trim();
			institute.HostID = hostId.Trim();
			institute.PartnerID = partnerId.Trim();
			institute.UserID = userid.Trim();
			institute.Name = bankName;
			institute.Ort = bankOrt;
			institute.EbicsVersion = ebicsVersion;

			if (addTable)
			{
				_dataSetClientConfig.DataTableInstitute.Add(institute);
			}

			await SaveConfigData();
		}


		internal bool GetContractParameters(out string bic, out string protocol, out string dns, out string path, out int port,
			out string hostId, out string partnerId, out string userid, out int initState, out string ebicsVersion)
		{
			// All outputs get defaults first because out parameters must be assigned before the
			// early return when no institute exists.
			port = initState = 0;
			bic = protocol = dns = path = hostId = partnerId = userid = ebicsVersion = String.Empty;
			if ((_dataSetClientConfig.DataTableInstitute == null) || (_dataSetClientConfig.DataTableInstitute.Count == 0))
				return false;

			port = _dataSetClientConfig.DataTableInstitute[0].Port;
			bic = _dataSetClientConfig.DataTableInstitute[0].BIC;
			protocol = _dataSetClientConfig.DataTableInstitute[0].Protokoll;
			dns = _dataSetClientConfig.DataTableInstitute[0].DNS;
			path = _dataSetClientConfig.DataTableInstitute[0].Path;
			hostId = _dataSetClientConfig.DataTableInstitute[0].HostID;
			partnerId = _dataSetClientConfig.DataTableInstitute[0].PartnerID;
			userid = _dataSetClientConfig.DataTableInstitute[0].UserID;
			initState = _dataSetClientConfig.DataTableInstitute[0].InitState;
			ebicsVersion = _dataSetClientConfig.DataTableInstitute[0].EbicsVersion;
			return true;
		}


		/// <summary>
		/// Speichert einen neuen Zustand der Banken- und Kundenkommunikation, diese Methode unterstüzt nur RSA-Schüssel
		/// </summary>
		internal async Task<int> SaveInitstate(int newState)
		{
			return await SaveInitstate(newState, null, null, null);
		}

		/// <summary>
		/// Raises the first institute's InitState but never lowers it: with a stored 3 and newState
		/// 2, the stored 3 is kept and returned. Without a certificate, the set is saved only when
		/// the state actually rose. With one, a single GUID (the existing auth certificate id or a
		/// new one) becomes the auth, crypt and sign id, UseCertsAsKeys is set, the record is
		/// written, and the set is saved even if the state did not change. With no institute,
		/// nothing changes and newState is returned as passed.
		/// </summary>
		internal async Task<int> SaveInitstate(int newState, string certPublicKey, string certPrivateKey, string pwdCertPrivateKey)
		{
			bool update = false;
			if ((_dataSetClientConfig.DataTableInstitute == null) || (_dataSetClientConfig.DataTableInstitute.Count == 0))
			{
				//ignore
			}
			else
			{
				if (_dataSetClientConfig.DataTableInstitute[0].InitState >= newState)
				{
					//ignore, old state is bigger than new one
					newState = _dataSetClientConfig.DataTableInstitute[0].InitState;
				}
				else
				{
					_dataSetClientConfig.DataTableInstitute[0].InitState = newState;
					update = true;
				}

				if (certPublicKey == null)
				{
					//no certs willing to update in database, but maybe the new state
					if (update)
						await SaveConfigData();
				}
				else
				{
					//In case of certificate installation inside ini-step we have to update the data
					//First get the GUID of the certificate
					string guid = string.Empty;
					if (string.IsNullOrEmpty(_dataSetClientConfig.DataTableInstitute[0].MyAuthCertId))
					{
						guid = _dataSetClientConfig.DataTableInstitute[0].MyAuthCertId = Guid.NewGuid().ToString();
					}
					else
					{
						guid = _dataSetClientConfig.DataTableInstitute[0].MyAuthCertId;
					}

					//Assign this new certificate to institut
					_dataSetClientConfig.DataTableInstitute[0].UseCertsAsKeys = true;

					//Save this certificate into config database
					SaveCertRecord(guid, certPublicKey, certPrivateKey, pwdCertPrivateKey);

					_dataSetClientConfig.DataTableInstitute[0].MyCryptCertId = guid;
					_dataSetClientConfig.DataTableInstitute[0].MySignCertId = guid;

					await SaveConfigData();
				}
			}
			return newState;
		}


		/// <summary>
		/// Creates or updates the DataTableMyCerts row for guid. File paths and password are stored
		/// as given, with a null password stored as empty. The certificate is loaded from the
		/// private key path, and its Bazooga string replaces the stored one; a new row is appended
		/// only after all fields are set.
		/// </summary>
		private void SaveCertRecord(string guid, string certPublicKey, string certPrivateKey, string pwdCertPrivateKey)
		{
			bool addRecord = false;
			DataTableMyCerts myCert = null;
			DataTableMyCerts[] certArr = _dataSetClientConfig.DataTableMyCerts.Where(c => c.Id == guid).ToArray();
			if (certArr.Length < 1)
			{
				addRecord = true;
				myCert = new DataTableMyCerts();
				myCert.Id = guid;
			}
			else
			{
				myCert = certArr[0];
			}

			//Nur die Pfade sichern, verschlüsselt, wenn es gewollt ist
			myCert.FilenamePublic = certPublicKey;
			myCert.FilenamePrivate = certPrivateKey;
			myCert.PwdPrivate = string.IsNullOrEmpty(pwdCertPrivateKey) ? string.Empty : pwdCertPrivateKey;

			//Ins Sicherungsfeld "Bazooga" wird der HashCode aus der Zertifikat abgelegt, um Modifikationen zu erkennen.
			IX509Certificate hugo = ebicsJob.FtxSpecificPlatform.CryptoManager.GetX509Certificate(certPrivateKey);
			// The password is set before GetBazoogaString is read from the certificate.
			hugo.SetPassword(pwdCertPrivateKey);
			myCert.Bazooga = hugo.GetBazoogaString();

			if (addRecord)
				_dataSetClientConfig.DataTableMyCerts.Add(myCert);
		}


		/// <summary>
		/// Builds a CRLF-separated summary of the first institute and the first key record for its
		/// host ID, whether accepted or not. Without keys the summary ends with a marker line, and
		/// the acceptance time is added only for accepted keys with a stored timestamp.
		/// </summary>
		internal string GetBankDaten4TextBox()
		{
			if (_dataSetClientConfig.DataTableInstitute == null || _dataSetClientConfig.DataTableInstitute.Count == 0)
				return string.Empty;

			DataTablePartnerKeys[] partners = _dataSetClientConfig.DataTablePartnerKeys.Where(k => k.HostID == _dataSetClientConfig.DataTableInstitute[0].HostID).ToArray();

			//Unabhängig von der Versionnummer
			string result = _dataSetClientConfig.DataTableInstitute[0].Name + ", " + _dataSetClientConfig.DataTableInstitute[0].Ort + "\r\n";
			result += "BIC: " + _dataSetClientConfig.DataTableInstitute[0].BIC + "\r\n";
			result += "Host ID: " + _dataSetClientConfig.DataTableInstitute[0].HostID + "\r\n";

			if (partners.Length == 0)
			{
				result += "*** keine Schlüssel gefunden ***";
				return result;
			}

			DataTablePartnerKeys partner = partners[0];

			result += "Authentifikationssignatur: " + partner.VersionAuth + "\r\n";
			result += "Verschlüsselung: " + partner.VersionCrypt + "\r\n";
			result += "Empfangsdatum: " + partner.TsReceived.ToString("dd.MM.yyyy HH:mm:ss") + "\r\n";
			if (partner.Accepted && !string.IsNullOrEmpty(partner.TsAccespted))
			{
				result += "Schlüssel akzeptiert: " + partner.TsAccespted + "\r\n";
			}
			return result;
		}

		/// <summary>
		/// Computes the auth and crypt key hashes of the first bank's first key record as
		/// single-line upper-case strings, removing the CRLF from CreateHash. Returns the record's
		/// Accepted flag, so false means either no data or not yet accepted; empty hashes tell the
		/// two apart.
		/// </summary>
		internal bool GetSchluesselDaten4TextBox(out string cryptoHash, out string authHash)
		{
			cryptoHash = string.Empty;
			authHash = string.Empty;

			DataTableInstitute[] banks = _dataSetClientConfig.DataTableInstitute.Select(i => i).ToArray();
			if (banks.Length == 0)
				return false;

			DataTableInstitute bank = banks[0];
			DataTablePartnerKeys[] partnersKeys = _dataSetClientConfig.DataTablePartnerKeys.Where(k => k.HostID == bank.HostID).ToArray();
			if (partnersKeys.Length == 0)
				return false;

			DataTablePartnerKeys partnerKeys = partnersKeys[0];

			string algString = CreateHash(ToHexString(Convert.FromBase64String(partnerKeys.ExponentAuthB64), false),
										  ToHexString(Convert.FromBase64String(partnerKeys.ModulusAuthB64), false));
			authHash = algString.ToUpper().Replace("\r\n", "");

			algString = CreateHash(ToHexString(Convert.FromBase64String(partnerKeys.ExponentCryptB64), false),
									ToHexString(Convert.FromBase64String(partnerKeys.ModulusCryptB64), false));
			cryptoHash = algString.ToUpper().Replace("\r\n", "");

			return partnerKeys.Accepted;
		}


		/// <summary>
		/// Same hashes as the other overload, but kept in their two-line form under version
		/// captions. Returns an empty string with no institute and a marker text with no keys,
		/// leaving isKeyAccepted false.
		/// </summary>
		internal string GetSchluesselDaten4TextBox(out bool isKeyAccepted)
		{
			isKeyAccepted = false;

			DataTableInstitute[] banks = _dataSetClientConfig.DataTableInstitute.Select(i => i).ToArray();
			if (banks.Length == 0)
				return string.Empty;

			DataTableInstitute bank = banks[0];
			DataTablePartnerKeys[] partnersKeys = _dataSetClientConfig.DataTablePartnerKeys.Where(k => k.HostID == bank.HostID).ToArray();
			if (partnersKeys.Length == 0)
				return "*** keine Schlüssel gefunden ***";

			string hashValue = string.Empty;

			DataTablePartnerKeys partnerKeys = partnersKeys[0];

			string algString = CreateHash(ToHexString(Convert.FromBase64String(partnerKeys.ExponentAuthB64), false),
										  ToHexString(Convert.FromBase64String(partnerKeys.ModulusAuthB64), false));

			hashValue = String.Format("Hashwert Schlüssel Authentifikation {0}:\r\n", partnerKeys.VersionAuth) + algString.ToUpper() + "\r\n\r\n";
			algString = CreateHash(ToHexString(Convert.FromBase64String(partnerKeys.ExponentCryptB64), false),
									ToHexString(Convert.FromBase64String(partnerKeys.ModulusCryptB64), false));
			hashValue += String.Format("Hashwert Schlüssel Verschlüsselung {0}:\r\n", partnerKeys.VersionCrypt) + algString.ToUpper();
			isKeyAccepted = partnerKeys.Accepted;
			return hashValue;
		}


		/// <summary>
		/// Leading zero digits are stripped from the exponent and modulus hex, the two are joined
		/// by one blank, and the SHA-256 digest of that text is hex-encoded with blanks and split
		/// into 48-character lines. Example: exponent bytes 01 00 01 become "010001", then "10001".
		/// The 32-byte digest gives 96 characters, so one CRLF goes in after the 48th, giving two
		/// lines of 16 bytes, each ending in a blank.
		/// </summary>
		private string CreateHash(string exponent, string modulus)
		{
			while (exponent[0] == '0')
				exponent = exponent.Substring(1);

			while (modulus[0] == '0')
				modulus = modulus.Substring(1);

			string ret = String.Format("{0} {1}", exponent, modulus);
			string hash = ToHexString(ebicsJob.FtxSpecificPlatform.CryptoManager.Sha256().ComputeHash(ret), true);

			InsertCrLf(ref hash, 48);
			return hash;
		}


		/// <summary>
		/// Inserts CRLF after every zeilenLanege characters, stepping past the two inserted ones,
		/// and adds none once the rest fits. With 96 characters and 48 there is one break only,
		/// since 50 + 48 reaches the new length 98.
		/// </summary>
		private void InsertCrLf(ref string targetString, int zeilenLanege)
		{
			int pos = 0;
			while (true)
			{
				if (pos + zeilenLanege >= targetString.Length)
					break;

				pos += zeilenLanege;
				targetString = targetString.Insert(pos, "\r\n");
				pos += 2;
			}
		}

		/// <summary>
		/// Writes each byte as two lower-case hex digits, plus a trailing blank when withBlanks is
		/// set: 0xAB gives "ab" or "ab ". The result has 2 or 3 characters per byte, and an empty
		/// array gives an empty string.
		/// </summary>
		internal static string ToHexString(byte[] bytes, bool withBlanks)
		{
			int i = withBlanks ? 3 : 2;
			var hexDigits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
			var chars = new char[bytes.Length * i];
			for (int index = 0; index < bytes.Length; index++)
			{
				int b = bytes[index];
				chars[index * i] = hexDigits[b >> 4];
				chars[index * i + 1] = hexDigits[b & 0xF];
				if (withBlanks)
					chars[index * i + 2] = ' ';
			}
			return new string(chars);
		}

		/// <summary>
		/// Setzt den Flag accepted
		/// </summary>
		internal async void AcceptKey()
		{
			// Callers of AcceptKey cannot await the save, unlike LoadConfigData, which awaits
			// AcceptKeyTask directly.
			await AcceptKeyTask();
		}

		/// <summary>
		/// Marks the first key record for the first institute's host ID as accepted with a local
		/// timestamp and saves. An already accepted record is left alone without saving, and an
		/// exception is thrown when no institute or no key record exists.
		/// </summary>
		private async Task AcceptKeyTask()
		{
			DataTableInstitute[] banks = _dataSetClientConfig.DataTableInstitute.Select(i => i).ToArray();
			if (banks.Length == 0)
				throw new Exception("Kann kein Institut finden.");

			DataTableInstitute bank = banks[0];
			DataTablePartnerKeys[] partnersKeys = _dataSetClientConfig.DataTablePartnerKeys.Where(k => k.HostID == bank.HostID).ToArray();
			if (partnersKeys.Length == 0)
				throw new Exception("Kann keine öffentlichen Schlüssel des Instituts finden.");

			DataTablePartnerKeys partnerKeys = partnersKeys[0];

			if (!partnerKeys.Accepted)
			{
				partnerKeys.Accepted = true;
				partnerKeys.TsAccespted = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
				await SaveConfigData();
			}
		}


		/// <summary>
		/// Reports the first institute's data with a fixed contract file name; with no institute
		/// the strings stay empty and initState is -1, unlike the 0 that new institute entries
		/// start with.
		/// </summary>
		internal void GetData4FtxDb(out string contractFile, out string bic, out string partnerId, out string userId, out int initState, out string ebicsVersion)
		{
			contractFile = @"Hugo.Txt";
			bic = partnerId = userId = ebicsVersion = String.Empty;
			initState = -1;

			DataTableInstitute[] banks = _dataSetClientConfig.DataTableInstitute.Select(i => i).ToArray();

			//Keine Banken gefunden
			if (banks.Length == 0)
				return;

			DataTableInstitute bank = banks[0];
			bic = bank.BIC;
			partnerId = bank.PartnerID;
			userId = bank.UserID;
			initState = bank.InitState;
			ebicsVersion = bank.EbicsVersion;
		}


        /// <summary>
        /// Builds the H3K order data for the certificate and signs exactly that string, so
        /// orderData must be sent unchanged for the signature to match it.
        /// </summary>
        internal void CreateXmlAllKeyVersions(string privateKeyFile, string privateKeyFilePwd, IX509Certificate certificate, string partnerId, string userId, string ebicsXmlns, out string orderData, out string userSignatureData)
		{
			CreateH3KRequestOrderDataXml(certificate, partnerId, userId, ebicsXmlns, out orderData);
			Sign(privateKeyFile, privateKeyFilePwd, orderData, partnerId, userId, out userSignatureData);
		}

		private void Sign(string privateKeyFile, string privateKeyFilePwd, string orderData, string partnerId, string userId, out string userSignatureData)
		{
			// The platform crypto service signs the order data with the private key file and its
			// password.
			byte[] signature = ebicsJob.FtxSpecificPlatform.CryptoManager.GetCryptoService().Sign(privateKeyFile, privateKeyFilePwd, orderData);
			Sign signDoc = new Sign(null, null, null);
			// The signature goes Base64-encoded into the user signature document, together with
			// SignatureVersion, partner ID and user ID.
			userSignatureData = signDoc.CreateSignatureDataDocument(SignatureVersion, Convert.ToBase64String(signature), partnerId, userId);
		}

		/// <summary>
		/// Writes a ds:X509Data element holding the certificate in Base64 under the XML Signature
		/// namespace.
		/// </summary>
		private void GetCertificateInfo(IX509Certificate certificate, ref XmlWriter writer)
		{
			writer.WriteStartElement("ds", "X509Data", xmlnsDs);
			writer.WriteElementString("ds", "X509Certificate", xmlnsDs, certificate.GetCertificateBase64());			
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Writes the H3K order data with the same certificate in the signature, authentication and
		/// encryption blocks, each followed by its version element, then partner ID and user ID.
		/// </summary>
		private void CreateH3KRequestOrderDataXml(IX509Certificate certificate, string partnerId, string userId, string ebicsXmlns, out string orderData)
		{
			orderData = string.Empty;
			XmlWriterSettings xmlSettings = new XmlWriterSettings();
			xmlSettings.NewLineChars = "\r\n"; //CRLF is the standard newline used by Windows
			xmlSettings.NewLineHandling = NewLineHandling.Replace;

			StringBuilder textBuffer = new StringBuilder();

			XmlWriter writer = XmlWriter.Create(textBuffer, xmlSettings);
			writer.WriteStartDocument(); //XML header

			writer.WriteStartElement("H3KRequestOrderData", ebicsXmlns);

			writer.WriteStartElement("SignatureCertificateInfo");
			GetCertificateInfo(certificate, ref writer);
			writer.WriteElementString("SignatureVersion", SignatureVersion);
			writer.WriteEndElement();

			writer.WriteStartElement("AuthenticationCertificateInfo");
			GetCertificateInfo(certificate, ref writer);
			writer.WriteElementString("AuthenticationVersion", "X002");
			writer.WriteEndElement();

			writer.WriteStartElement("EncryptionCertificateInfo");
			GetCertificateInfo(certificate, ref writer);
			writer.WriteElementString("EncryptionVersion", "E002");
			writer.WriteEndElement();

			writer.WriteElementString("PartnerID", partnerId);
			writer.WriteElementString("UserID", userId);
			writer.WriteEndElement();
			writer.WriteEndDocument(); //End the document
			// Dispose must come before textBuffer is read, since it flushes the writer's pending
			// output.
			writer.Dispose(); //Flush the buffer since the XmlTextWriter isn't closed                 

			// A writer over a StringBuilder declares utf-16 in the XML header; only that quoted
			// declaration value is rewritten to utf-8, and the characters themselves are not
			// changed.
			orderData = textBuffer.ToString().Replace("\"utf-16\"", "\"utf-8\"");
		}
	}
}
