// Stand-in for an EBICS bank server (EBICS 2.4 H003 and 2.5 H004), the bank that NorviVo (005) speaks
// to at the URL of its contract. It keeps its own authentication (X002) and encryption (E002) keys and
// its subscribers (partner and user id, state, the keys they sent) in bank.xml of its folder, and:
// - INI and HIA (ebicsUnsecuredRequest) take the subscriber's signature key (A005/A006) and its
//   authentication and encryption keys; once both are in, the subscriber is ready (the stand-in takes
//   the place of the bank's check of the INI letter);
// - HPB (ebicsNoPubKeyDigestsRequest) checks the request's authentication signature and answers the
//   bank's public keys, encrypted for the subscriber's encryption key;
// - an upload (ebicsRequest with SignatureData) checks the authentication signature of each request and
//   the digests of the bank keys the client holds, decrypts the signature data and the order data of
//   its segments, checks the order signature (A005: RSA SHA-256, PKCS#1 v1.5; A006: PSS) with the
//   signer's key and keeps the order data in upload/<PartnerID>.<UserID>.<OrderType>.<OrderID>;
// - a download serves the first file of download/<OrderType>/, compressed and encrypted for the
//   subscriber's encryption key, in segments; a positive receipt moves it to delivered/<OrderType>/.
// Unknown subscribers, subscribers in the wrong state, bad signatures, outdated bank key digests,
// unknown transactions and empty mailboxes get their EBICS return codes. Its answers carry its own
// authentication signature. Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zlib;

namespace EbicsBank
{
    public sealed class EbicsBankServer : IDisposable
    {
        private const string XmlnsDs = "http://www.w3.org/2000/09/xmldsig#";
        private const string Sha256Uri = "http://www.w3.org/2001/04/xmlenc#sha256";
        private const string C14NUri = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
        private const string ReferenceUri = "#xpointer(//*[@authenticate='true'])";
        // Segments of the Base64 order data, in characters, as the client cuts its uploads.
        private const int SegmentSize = 1048576;

        private static readonly Dictionary<string, string> ReturnCodeNames = new Dictionary<string, string>
        {
            { "000000", "EBICS_OK" },
            { "011000", "EBICS_DOWNLOAD_POSTPROCESS_DONE" },
            { "011001", "EBICS_DOWNLOAD_POSTPROCESS_SKIPPED" },
            { "061001", "EBICS_AUTHENTICATION_FAILED" },
            { "061002", "EBICS_INVALID_REQUEST" },
            { "090005", "EBICS_NO_DOWNLOAD_DATA_AVAILABLE" },
            { "091002", "EBICS_INVALID_USER_OR_USER_STATE" },
            { "091003", "EBICS_USER_UNKNOWN" },
            { "091006", "EBICS_UNSUPPORTED_ORDER_TYPE" },
            { "091008", "EBICS_BANK_PUBKEY_UPDATE_REQUIRED" },
            { "091010", "EBICS_INVALID_XML" },
            { "091011", "EBICS_INVALID_HOST_ID" },
            { "091101", "EBICS_TX_UNKNOWN_TXID" },
            { "091104", "EBICS_TX_SEGMENT_NUMBER_EXCEEDED" },
            { "091111", "EBICS_INVALID_SIGNATURE_FILE_FORMAT" },
            { "091201", "EBICS_KEYMGMT_UNSUPPORTED_VERSION_SIGNATURE" },
            { "091202", "EBICS_KEYMGMT_UNSUPPORTED_VERSION_AUTHENTICATION" },
            { "091203", "EBICS_KEYMGMT_UNSUPPORTED_VERSION_ENCRYPTION" },
            { "091301", "EBICS_SIGNATURE_VERIFICATION_FAILED" },
            { "091304", "EBICS_SIGNER_UNKNOWN" },
            { "091305", "EBICS_INVALID_SIGNER_STATE" },
        };

        private sealed class Subscriber
        {
            public string PartnerId, UserId, State = "New", SignatureVersion;
            // Public keys as RSA XML: bank-technical signature (INI), authentication and encryption (HIA).
            public string SignatureKey, AuthKey, EncryptionKey;
        }

        private sealed class Transaction
        {
            public bool IsUpload;
            public Subscriber Subscriber;
            public string OrderType, OrderId, SignatureData, File;
            public int NumSegments;
            public byte[] Key;
            // Upload: the Base64 segments received so far; download: the whole Base64 order data.
            public StringBuilder Data = new StringBuilder();
        }

        /// <summary>
        /// An EBICS return code for the header (technical) or the body (business).
        /// </summary>
        private sealed class EbicsException : Exception
        {
            public readonly string HeaderCode, BodyCode;

            public EbicsException(string code, bool business = false)
                : base(code)
            {
                this.HeaderCode = business ? "000000" : code;
                this.BodyCode = business ? code : "000000";
            }
        }

        private readonly object sync = new object();
        private readonly string folder;
        private readonly string hostId;
        private readonly string authKey, encryptionKey;
        private readonly List<Subscriber> subscribers = new List<Subscriber>();
        private readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();
        private int lastOrderId;
        private HttpListener listener;

        /// <summary>
        /// The bank of hostId, with its keys and subscribers from folder/bank.xml, or new keys.
        /// </summary>
        public EbicsBankServer(string folder, string hostId)
        {
            this.folder = Directory.CreateDirectory(folder).FullName;
            this.hostId = hostId;
            string stateFile = Path.Combine(this.folder, "bank.xml");
            if (File.Exists(stateFile))
            {
                XElement state = XElement.Load(stateFile);
                this.authKey = (string)state.Element("AuthKey");
                this.encryptionKey = (string)state.Element("EncryptionKey");
                this.subscribers.AddRange(state.Elements("Subscriber").Select(s => new Subscriber
                {
                    PartnerId = (string)s.Attribute("PartnerID"),
                    UserId = (string)s.Attribute("UserID"),
                    State = (string)s.Attribute("State"),
                    SignatureVersion = (string)s.Attribute("SignatureVersion"),
                    SignatureKey = (string)s.Element("SignatureKey"),
                    AuthKey = (string)s.Element("AuthKey"),
                    EncryptionKey = (string)s.Element("EncryptionKey"),
                }));
            }
            else
            {
                this.authKey = new RSACryptoServiceProvider(2048).ToXmlString(true);
                this.encryptionKey = new RSACryptoServiceProvider(2048).ToXmlString(true);
                this.Save();
            }
        }

        /// <summary>
        /// Each line of what the bank does; Main writes it to the console.
        /// </summary>
        public Action<string> Log { get; set; }

        /// <summary>
        /// The URL with the path the test bank's contract names, set by Start.
        /// </summary>
        public string Url { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// The hashes of the bank's authentication and encryption keys, as its letter shows them:
        /// upper-case hex pairs separated by blanks.
        /// </summary>
        public string AuthKeyHash { get { return LetterHash(this.authKey); } }

        public string EncryptionKeyHash { get { return LetterHash(this.encryptionKey); } }

        /// <summary>
        /// A subscriber the bank has set up, in state New until INI and HIA have come.
        /// </summary>
        public void AddSubscriber(string partnerId, string userId)
        {
            lock (this.sync)
            {
                if (this.FindSubscriber(partnerId, userId) == null)
                {
                    this.subscribers.Add(new Subscriber { PartnerId = partnerId, UserId = userId });
                    this.Save();
                }
            }
        }

        /// <summary>
        /// New, PartlyInitialised (INI), PartlyInitialised (HIA) or Ready; null for an unknown subscriber.
        /// </summary>
        public string GetSubscriberState(string partnerId, string userId)
        {
            lock (this.sync)
            {
                Subscriber subscriber = this.FindSubscriber(partnerId, userId);
                return subscriber == null ? null : subscriber.State;
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 (as 127.0.0.1 and as localhost) at the port given, or at a free one for 0.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            this.listener = new HttpListener();
            // It serves plain HTTP on the loopback address only, whereas EBICS requires the bank
            // to be reached over TLS.
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Prefixes.Add("http://localhost:" + port + "/");
            this.listener.Start();
            this.Port = port;
            this.Url = "http://localhost:" + port + "/EBICS.aspx";
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            HttpListener serving = this.listener;
            this.listener = null;
            if (serving != null)
            {
                serving.Close();
            }
        }

        private void Serve()
        {
            HttpListener serving = this.listener;
            while (serving != null && serving.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = serving.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => this.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = reader.ReadToEnd();
            }

            string answer;
            lock (this.sync)
            {
                try
                {
                    answer = this.Answer(request);
                }
                catch (Exception e)
                {
                    this.Log?.Invoke(e.ToString());
                    context.Response.StatusCode = 500;
                    answer = e.Message;
                }
            }

            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/xml; charset=UTF-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The bank's answer to one EBICS request.
        /// </summary>
        public string Answer(string requestXml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try
            {
                doc.LoadXml(requestXml);
            }
            catch (XmlException)
            {
                return this.Response(null, "urn:org:ebics:H004", "H004", null, 0, new EbicsException("091010"));
            }

            XmlElement root = doc.DocumentElement;
            string ns = root.NamespaceURI;
            string version = root.GetAttribute("Version");
            string orderType = Text(doc, "OrderType");
            string phase = Text(doc, "TransactionPhase");
            this.Log?.Invoke(string.Format("{0} {1} {2} {3}/{4} {5}", root.LocalName, version, orderType ?? string.Empty, Text(doc, "PartnerID"), Text(doc, "UserID"), phase ?? string.Empty));
            Transaction transaction = null;
            try
            {
                if (root.LocalName != "ebicsUnsecuredRequest" && root.LocalName != "ebicsNoPubKeyDigestsRequest" && root.LocalName != "ebicsRequest")
                {
                    throw new EbicsException("061002");
                }

                string txId = Text(doc, "TransactionID");
                if (txId == null && Text(doc, "HostID") != this.hostId)
                {
                    throw new EbicsException("091011");
                }

                switch (root.LocalName)
                {
                    case "ebicsUnsecuredRequest":
                        return this.KeyManagement(doc, ns, version, orderType);
                    case "ebicsNoPubKeyDigestsRequest":
                        return this.Hpb(doc, ns, version);
                }

                if (txId == null)
                {
                    // The request's Nonce and Timestamp are never read here, so a replayed request
                    // is answered like a new one; an EBICS bank checks both to refuse replays.
                    Subscriber subscriber = this.Authenticate(doc, ns, this.ReadySubscriber(doc));
                    this.CheckBankKeyDigests(doc, ns);
                    transaction = doc.GetElementsByTagName("SignatureData", ns).Count > 0
                        ? this.UploadInitialisation(doc, ns, subscriber, orderType)
                        : this.DownloadInitialisation(subscriber, orderType);
                    return this.Response(doc, ns, version, transaction, 1, null);
                }

                if (!this.transactions.TryGetValue(txId, out transaction))
                {
                    throw new EbicsException("091101");
                }

                this.Authenticate(doc, ns, transaction.Subscriber);
                if (phase == "Receipt")
                {
                    this.transactions.Remove(txId);
                    return this.Response(doc, ns, version, transaction, 0, new EbicsException(this.Receipt(transaction, Text(doc, "ReceiptCode"))));
                }

                int segment = int.Parse(Text(doc, "SegmentNumber"));
                if (segment < 1 || segment > Math.Max(transaction.NumSegments, 1))
                {
                    throw new EbicsException("091104");
                }

                if (transaction.IsUpload)
                {
                    // Upload segments are appended in the order they arrive, whatever
                    // SegmentNumber they carry, so a repeated segment is appended twice and the
                    // only bound is the range check above; an EBICS bank expects the segments of a
                    // transaction in sequence.
                    transaction.Data.Append(Text(doc, "OrderData"));
                    if (segment >= transaction.NumSegments)
                    {
                        this.transactions.Remove(txId);
                        this.CompleteUpload(transaction);
                    }
                }

                return this.Response(doc, ns, version, transaction, segment, null);
            }
            catch (EbicsException e)
            {
                // The transaction ends with the error; the answer names none.
                if (transaction != null)
                {
                    this.transactions.Remove(this.transactions.FirstOrDefault(t => t.Value == transaction).Key ?? string.Empty);
                }

                this.Log?.Invoke(string.Format("  -> {0} {1}", e.HeaderCode, e.BodyCode));
                return this.Response(doc, ns, version, null, 0, e);
            }
            catch (Exception e)
            {
                this.Log?.Invoke("  -> " + e.Message);
                return this.Response(doc, ns, version, null, 0, new EbicsException("061002"));
            }
        }

        /// <summary>
        /// INI takes the subscriber's signature key, HIA its authentication and encryption keys.
        /// </summary>
        private string KeyManagement(XmlDocument doc, string ns, string version, string orderType)
        {
            Subscriber subscriber = this.FindSubscriber(Text(doc, "PartnerID"), Text(doc, "UserID"));
            if (subscriber == null)
            {
                throw new EbicsException("091003");
            }

            var orderData = new XmlDocument { XmlResolver = null };
            orderData.LoadXml(Encoding.UTF8.GetString(ZlibStream.UncompressBuffer(Convert.FromBase64String(Text(doc, "OrderData")))));
            switch (orderType)
            {
                case "INI":
                    if (subscriber.SignatureKey != null)
                    {
                        throw new EbicsException("091002");
                    }

                    subscriber.SignatureVersion = Text(orderData, "SignatureVersion");
                    if (subscriber.SignatureVersion != "A005" && subscriber.SignatureVersion != "A006")
                    {
                        throw new EbicsException("091201");
                    }

                    subscriber.SignatureKey = PublicKey(orderData.DocumentElement);
                    break;

                case "HIA":
                    if (subscriber.AuthKey != null)
                    {
                        throw new EbicsException("091002");
                    }

                    if (Text(orderData, "AuthenticationVersion") != "X002")
                    {
                        throw new EbicsException("091202");
                    }

                    if (Text(orderData, "EncryptionVersion") != "E002")
                    {
                        throw new EbicsException("091203");
                    }

                    subscriber.AuthKey = PublicKey((XmlElement)orderData.GetElementsByTagName("AuthenticationPubKeyInfo", ns)[0]);
                    subscriber.EncryptionKey = PublicKey((XmlElement)orderData.GetElementsByTagName("EncryptionPubKeyInfo", ns)[0]);
                    break;

                default:
                    throw new EbicsException("091006");
            }

            subscriber.State = subscriber.SignatureKey == null ? "PartlyInitialised (HIA)" : subscriber.AuthKey == null ? "PartlyInitialised (INI)" : "Ready";
            this.Save();
            this.Log?.Invoke(string.Format("  -> {0}/{1} {2}", subscriber.PartnerId, subscriber.UserId, subscriber.State));
            return this.KeyManagementResponse(ns, version, null, new EbicsException("000000"));
        }

        /// <summary>
        /// HPB: the bank's public keys, for a ready subscriber whose request it could authenticate.
        /// </summary>
        private string Hpb(XmlDocument doc, string ns, string version)
        {
            Subscriber subscriber = this.Authenticate(doc, ns, this.ReadySubscriber(doc));
            XNamespace ebics = ns;
            XNamespace ds = XmlnsDs;
            Func<string, string, string, XElement> keyInfo = (name, versionName, key) =>
            {
                RSAParameters parameters = Rsa(key).ExportParameters(false);
                return new XElement(ebics + name,
                    new XElement(ebics + "PubKeyValue", new XElement(ds + "RSAKeyValue",
                        new XElement(ds + "Modulus", Convert.ToBase64String(parameters.Modulus)),
                        new XElement(ds + "Exponent", Convert.ToBase64String(parameters.Exponent)))),
                    new XElement(ebics + versionName, name.StartsWith("Auth") ? "X002" : "E002"));
            };
            var orderData = new XElement(ebics + "HPBResponseOrderData",
                new XAttribute(XNamespace.Xmlns + "ds", XmlnsDs),
                keyInfo("AuthenticationPubKeyInfo", "AuthenticationVersion", this.authKey),
                keyInfo("EncryptionPubKeyInfo", "EncryptionVersion", this.encryptionKey),
                new XElement(ebics + "HostID", this.hostId));
            string orderDataB64;
            XElement encryptionInfo = this.EncryptFor(ebics, subscriber, Encoding.UTF8.GetBytes(orderData.ToString(SaveOptions.DisableFormatting)), out orderDataB64);
            return this.KeyManagementResponse(ns, version, new XElement(ebics + "DataTransfer", encryptionInfo, new XElement(ebics + "OrderData", orderDataB64)), new EbicsException("000000"));
        }

        private Transaction UploadInitialisation(XmlDocument doc, string ns, Subscriber subscriber, string orderType)
        {
            if (Text(doc, "EncryptionPubKeyDigest") != KeyHash(this.encryptionKey))
            {
                throw new EbicsException("091008");
            }

            var transaction = new Transaction
            {
                IsUpload = true,
                Subscriber = subscriber,
                OrderType = orderType,
                OrderId = Text(doc, "OrderID") ?? this.NextOrderId(),
                NumSegments = int.Parse(Text(doc, "NumSegments")),
                Key = Rsa(this.encryptionKey).Decrypt(Convert.FromBase64String(Text(doc, "TransactionKey")), RSAEncryptionPadding.Pkcs1),
            };
            try
            {
                transaction.SignatureData = Encoding.UTF8.GetString(Decrypt(Text(doc, "SignatureData"), transaction.Key));
            }
            catch (Exception)
            {
                throw new EbicsException("091111", true);
            }

            this.transactions.Add(NewTransactionId(), transaction);
            return transaction;
        }

        /// <summary>
        /// Checks the order signatures over the order data and keeps it.
        /// </summary>
        private void CompleteUpload(Transaction transaction)
        {
            byte[] orderData = transaction.NumSegments == 0 ? new byte[0] : Decrypt(transaction.Data.ToString(), transaction.Key);
            var signatureData = new XmlDocument { XmlResolver = null };
            XmlNodeList signatures;
            try
            {
                signatureData.LoadXml(transaction.SignatureData);
                signatures = signatureData.DocumentElement.ChildNodes;
            }
            catch (XmlException)
            {
                throw new EbicsException("091111", true);
            }

            foreach (XmlElement signature in signatures.OfType<XmlElement>())
            {
                Subscriber signer = this.FindSubscriber(Text(signature, "PartnerID"), Text(signature, "UserID"));
                if (signer == null)
                {
                    throw new EbicsException("091304", true);
                }

                if (signer.State != "Ready")
                {
                    throw new EbicsException("091305", true);
                }

                bool verified;
                try
                {
                    verified = Rsa(signer.SignatureKey).VerifyData(orderData, Convert.FromBase64String(Text(signature, "SignatureValue")), HashAlgorithmName.SHA256,
                        Text(signature, "SignatureVersion") == "A006" ? RSASignaturePadding.Pss : RSASignaturePadding.Pkcs1);
                }
                catch (Exception)
                {
                    verified = false;
                }

                if (!verified)
                {
                    throw new EbicsException("091301", true);
                }
            }

            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(this.folder, "upload")).FullName,
                string.Join(".", transaction.Subscriber.PartnerId, transaction.Subscriber.UserId, transaction.OrderType, transaction.OrderId));
            File.WriteAllBytes(file, orderData);
            File.WriteAllText(file + ".signature.xml", transaction.SignatureData);
            this.Log?.Invoke("  -> kept " + file);
        }

        /// <summary>
        /// The first file waiting in download/orderType, encrypted for the subscriber.
        /// </summary>
        private Transaction DownloadInitialisation(Subscriber subscriber, string orderType)
        {
            string mailbox = Path.Combine(this.folder, "download", orderType);
            string file = Directory.Exists(mailbox) ? Directory.GetFiles(mailbox).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
            if (file == null)
            {
                throw new EbicsException("090005", true);
            }

            var transaction = new Transaction { Subscriber = subscriber, OrderType = orderType, File = file };
            this.transactions.Add(NewTransactionId(), transaction);
            return transaction;
        }

        /// <summary>
        /// A positive receipt (code 0) delivers the file: it moves to delivered/orderType.
        /// </summary>
        private string Receipt(Transaction transaction, string receiptCode)
        {
            if (transaction.IsUpload || receiptCode != "0")
            {
                return "011001";
            }

            string delivered = Directory.CreateDirectory(Path.Combine(this.folder, "delivered", transaction.OrderType)).FullName;
            File.Move(transaction.File, Path.Combine(delivered, Path.GetFileName(transaction.File)));
            this.Log?.Invoke("  -> delivered " + transaction.File);
            return "011000";
        }

        private Subscriber ReadySubscriber(XmlDocument doc)
        {
            Subscriber subscriber = this.FindSubscriber(Text(doc, "PartnerID"), Text(doc, "UserID"));
            if (subscriber == null)
            {
                throw new EbicsException("091003");
            }

            if (subscriber.State != "Ready")
            {
                throw new EbicsException("091002");
            }

            return subscriber;
        }

        /// <summary>
        /// Checks the request's AuthSignature with the subscriber's authentication key.
        /// </summary>
        private Subscriber Authenticate(XmlDocument doc, string ns, Subscriber subscriber)
        {
            var signature = (XmlElement)doc.GetElementsByTagName("AuthSignature", ns)[0];
            XmlElement signedInfo = signature == null ? null : signature["SignedInfo", XmlnsDs];
            XmlElement reference = signedInfo == null ? null : signedInfo["Reference", XmlnsDs];
            if (reference == null || reference.GetAttribute("URI") != ReferenceUri
                || reference["DigestValue", XmlnsDs].InnerText != Digest(doc)
                || !Rsa(subscriber.AuthKey).VerifyData(Encoding.ASCII.GetBytes(Canonical(signedInfo)), Convert.FromBase64String(signature["SignatureValue", XmlnsDs].InnerText),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                throw new EbicsException("061001");
            }

            return subscriber;
        }

        /// <summary>
        /// The client names the bank keys it holds by their hashes; they must be the bank's keys.
        /// </summary>
        private void CheckBankKeyDigests(XmlDocument doc, string ns)
        {
            var digests = (XmlElement)doc.GetElementsByTagName("BankPubKeyDigests", ns)[0];
            if (digests == null || Text(digests, "Authentication") != KeyHash(this.authKey) || Text(digests, "Encryption") != KeyHash(this.encryptionKey))
            {
                throw new EbicsException("091008");
            }
        }

        private string KeyManagementResponse(string ns, string version, XElement dataTransfer, EbicsException codes)
        {
            XNamespace ebics = ns;
            return new XElement(ebics + "ebicsKeyManagementResponse",
                new XAttribute(XNamespace.Xmlns + "ds", XmlnsDs),
                new XAttribute("Version", version),
                new XAttribute("Revision", "1"),
                new XElement(ebics + "header", new XAttribute("authenticate", "true"),
                    new XElement(ebics + "static"),
                    new XElement(ebics + "mutable", ReturnCodeElements(ebics, codes.HeaderCode))),
                new XElement(ebics + "body",
                    dataTransfer,
                    new XElement(ebics + "ReturnCode", new XAttribute("authenticate", "true"), codes.BodyCode))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// An ebicsResponse, signed by the bank: for transaction's segment, or for codes without a
        /// transaction. A key management request answers with a key management response.
        /// </summary>
        private string Response(XmlDocument request, string ns, string version, Transaction transaction, int segment, EbicsException codes)
        {
            string rootName = request == null ? "ebicsRequest" : request.DocumentElement.LocalName;
            if (rootName != "ebicsRequest")
            {
                return this.KeyManagementResponse(ns, version, null, codes);
            }

            codes = codes ?? new EbicsException("000000");
            XNamespace ebics = ns;
            string phase = (request == null ? null : Text(request, "TransactionPhase")) ?? "Initialisation";
            string txId = transaction == null ? null : this.transactions.FirstOrDefault(t => t.Value == transaction).Key;
            if (transaction != null && txId == null && codes.HeaderCode == "000000")
            {
                // A completed upload or a receipt: the transaction is no longer kept.
                txId = Text(request, "TransactionID");
            }

            var staticHeader = new XElement(ebics + "static");
            var mutableHeader = new XElement(ebics + "mutable", new XElement(ebics + "TransactionPhase", phase));
            var body = new XElement(ebics + "body");
            if (txId != null)
            {
                staticHeader.Add(new XElement(ebics + "TransactionID", txId));
            }

            if (transaction != null && segment > 0)
            {
                string orderData = null;
                if (!transaction.IsUpload)
                {
                    if (transaction.Data.Length == 0)
                    {
                        XElement encryptionInfo = this.EncryptFor(ebics, transaction.Subscriber, File.ReadAllBytes(transaction.File), out string data);
                        transaction.Data.Append(data);
                        transaction.NumSegments = (data.Length + SegmentSize - 1) / SegmentSize;
                        body.Add(new XElement(ebics + "DataTransfer", encryptionInfo));
                    }

                    int start = (segment - 1) * SegmentSize;
                    orderData = transaction.Data.ToString(start, Math.Min(SegmentSize, transaction.Data.Length - start));
                    if (segment == 1)
                    {
                        staticHeader.Add(new XElement(ebics + "NumSegments", transaction.NumSegments));
                    }
                    else
                    {
                        body.Add(new XElement(ebics + "DataTransfer"));
                    }

                    body.Element(ebics + "DataTransfer").Add(new XElement(ebics + "OrderData", orderData));
                }

                if (phase == "Transfer" || orderData != null)
                {
                    mutableHeader.Add(new XElement(ebics + "SegmentNumber", new XAttribute("lastSegment", segment >= transaction.NumSegments ? "true" : "false"), segment));
                }

                if (transaction.IsUpload)
                {
                    mutableHeader.Add(new XElement(ebics + "OrderID", transaction.OrderId));
                }
            }

            mutableHeader.Add(ReturnCodeElements(ebics, codes.HeaderCode));
            body.Add(new XElement(ebics + "ReturnCode", new XAttribute("authenticate", "true"), codes.BodyCode));
            var response = new XElement(ebics + "ebicsResponse",
                new XAttribute(XNamespace.Xmlns + "ds", XmlnsDs),
                new XAttribute("Version", version),
                new XAttribute("Revision", "1"),
                new XElement(ebics + "header", new XAttribute("authenticate", "true"), staticHeader, mutableHeader),
                body);
            return this.Sign(response.ToString(SaveOptions.DisableFormatting), ns);
        }

        private static IEnumerable<XElement> ReturnCodeElements(XNamespace ebics, string code)
        {
            yield return new XElement(ebics + "ReturnCode", code);
            yield return new XElement(ebics + "ReportText", string.Format("[{0}] {1}", ReturnCodeNames[code], code == "000000" ? "OK" : ReturnCodeNames[code].Substring(6).Replace('_', ' ').ToLowerInvariant()));
        }

        /// <summary>
        /// Compresses and encrypts data for the subscriber's encryption key (AES-128, zero IV, with a
        /// new transaction key that goes RSA-encrypted, PKCS#1 v1.5); answers the DataEncryptionInfo.
        /// </summary>
        private XElement EncryptFor(XNamespace ebics, Subscriber subscriber, byte[] data, out string orderDataB64)
        {
            using (var aes = new RijndaelManaged { KeySize = 128, IV = new byte[16], Padding = PaddingMode.ISO10126 })
            {
                aes.GenerateKey();
                byte[] compressed = ZlibStream.CompressBuffer(data);
                orderDataB64 = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(compressed, 0, compressed.Length));
                return new XElement(ebics + "DataEncryptionInfo", new XAttribute("authenticate", "true"),
                    new XElement(ebics + "EncryptionPubKeyDigest", new XAttribute("Version", "E002"), new XAttribute("Algorithm", Sha256Uri), KeyHash(subscriber.EncryptionKey)),
                    new XElement(ebics + "TransactionKey", Convert.ToBase64String(Rsa(subscriber.EncryptionKey).Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1))));
            }
        }

        private static byte[] Decrypt(string dataB64, byte[] key)
        {
            using (var aes = new RijndaelManaged { KeySize = 128, Key = key, IV = new byte[16], Padding = PaddingMode.ISO10126 })
            {
                byte[] data = Convert.FromBase64String(dataB64);
                return ZlibStream.UncompressBuffer(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// Adds the bank's AuthSignature after the header: the digest of every element marked
        /// authenticate="true" and the RSA SHA-256 signature of the SignedInfo, both canonical (C14N).
        /// </summary>
        private string Sign(string xml, string ns)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            Func<XmlElement, string, string, XmlElement> ds = (parent, name, algorithm) =>
            {
                XmlElement element = (XmlElement)parent.AppendChild(doc.CreateElement("ds", name, XmlnsDs));
                if (algorithm != null)
                {
                    element.SetAttribute("Algorithm", algorithm);
                }

                return element;
            };
            XmlElement signature = doc.CreateElement("AuthSignature", ns);
            XmlElement signedInfo = ds(signature, "SignedInfo", null);
            ds(signedInfo, "CanonicalizationMethod", C14NUri);
            ds(signedInfo, "SignatureMethod", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            XmlElement reference = ds(signedInfo, "Reference", null);
            reference.SetAttribute("URI", ReferenceUri);
            ds(ds(reference, "Transforms", null), "Transform", C14NUri);
            ds(reference, "DigestMethod", Sha256Uri);
            ds(reference, "DigestValue", null).InnerText = Digest(doc);
            doc.DocumentElement.InsertAfter(signature, doc.DocumentElement["header", ns]);
            ds(signature, "SignatureValue", null).InnerText = Convert.ToBase64String(Rsa(this.authKey).SignData(
                Encoding.ASCII.GetBytes(Canonical(signedInfo)), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            return doc.OuterXml;
        }

        private static string Digest(XmlDocument doc)
        {
            var canonical = new StringBuilder();
            foreach (XmlElement element in doc.SelectNodes("//*[@authenticate='true']"))
            {
                canonical.Append(Canonical(element));
            }

            return Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(canonical.ToString())));
        }

        /// <summary>
        /// The inclusive canonical form of element as it stands in its document: with the namespace
        /// declarations in scope from its ancestors.
        /// </summary>
        private static string Canonical(XmlElement element)
        {
            var fragment = new XmlDocument { PreserveWhitespace = true };
            var copy = (XmlElement)fragment.AppendChild(fragment.ImportNode(element, true));
            for (var ancestor = element.ParentNode as XmlElement; ancestor != null; ancestor = ancestor.ParentNode as XmlElement)
            {
                foreach (XmlAttribute attribute in ancestor.Attributes)
                {
                    if (attribute.NamespaceURI == "http://www.w3.org/2000/xmlns/" && copy.GetAttributeNode(attribute.Name) == null)
                    {
                        copy.Attributes.Append((XmlAttribute)fragment.ImportNode(attribute, true));
                    }
                }
            }

            var transform = new XmlDsigC14NTransform();
            transform.LoadInput(fragment);
            using (var reader = new StreamReader((Stream)transform.GetOutput(typeof(Stream)), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// SHA-256 of the lower-case hex exponent and modulus without leading zeros, joined by a blank,
        /// Base64: how EBICS names a public key.
        /// </summary>
        private static string KeyHash(string key)
        {
            RSAParameters parameters = Rsa(key).ExportParameters(false);
            Func<byte[], string> hex = bytes => string.Concat(bytes.Select(b => b.ToString("x2"))).TrimStart('0');
            return Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(hex(parameters.Exponent) + " " + hex(parameters.Modulus))));
        }

        private static string LetterHash(string key)
        {
            return BitConverter.ToString(Convert.FromBase64String(KeyHash(key))).Replace('-', ' ');
        }

        private static RSA Rsa(string keyXml)
        {
            RSA rsa = RSA.Create();
            rsa.FromXmlString(keyXml);
            return rsa;
        }

        /// <summary>
        /// The RSA key of a PubKeyValue (ds:Modulus, ds:Exponent) below element, as RSA XML.
        /// </summary>
        private static string PublicKey(XmlElement element)
        {
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent></RSAKeyValue>",
                element.GetElementsByTagName("Modulus", XmlnsDs)[0].InnerText.Trim(), element.GetElementsByTagName("Exponent", XmlnsDs)[0].InnerText.Trim());
        }

        private static string Text(XmlNode node, string localName)
        {
            XmlNodeList found = node is XmlDocument ? ((XmlDocument)node).GetElementsByTagName("*") : ((XmlElement)node).GetElementsByTagName("*");
            XmlNode first = found.Cast<XmlNode>().FirstOrDefault(n => n.LocalName == localName);
            return first == null ? null : first.InnerText;
        }

        private static string NewTransactionId()
        {
            byte[] id = new byte[16];
            new RNGCryptoServiceProvider().GetBytes(id);
            return string.Concat(id.Select(b => b.ToString("X2")));
        }

        private string NextOrderId()
        {
            return "B" + (++this.lastOrderId).ToString("000");
        }

        private Subscriber FindSubscriber(string partnerId, string userId)
        {
            return this.subscribers.FirstOrDefault(s => s.PartnerId == partnerId && s.UserId == userId);
        }

        private void Save()
        {
            new XElement("EbicsBank",
                new XAttribute("HostID", this.hostId),
                new XElement("AuthKey", this.authKey),
                new XElement("EncryptionKey", this.encryptionKey),
                this.subscribers.Select(s => new XElement("Subscriber",
                    new XAttribute("PartnerID", s.PartnerId),
                    new XAttribute("UserID", s.UserId),
                    new XAttribute("State", s.State),
                    s.SignatureVersion == null ? null : new XAttribute("SignatureVersion", s.SignatureVersion),
                    s.SignatureKey == null ? null : new XElement("SignatureKey", s.SignatureKey),
                    s.AuthKey == null ? null : new XElement("AuthKey", s.AuthKey),
                    s.EncryptionKey == null ? null : new XElement("EncryptionKey", s.EncryptionKey)))).Save(Path.Combine(this.folder, "bank.xml"));
        }
    }
}
