// Stand-in for the Swiss Post WebStamp SOAP API v3 server (document/literal SOAP 1.1) that talnonix
// asks for options. It serves the four operations the option classes call: get_medias, get_zones,
// get_pickup_dates and get_product_lists. It checks the application key of the identification
// against the keys it is given, and answers from the catalogue it is seeded with, naming each entry
// in the language asked (de, fr, it); get_product_lists keeps only the lists of the customer type
// asked, when one is. Any other request gets a SOAP fault.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WebStamp.StandIn {
    /// <summary>
    /// Start binds an HttpListener on the loopback address; when given 0, it first takes a free
    /// port from a TcpListener. It then starts a background thread whose loop hands each request to
    /// the thread pool until Dispose closes the listener. Handle reads the first child of the SOAP
    /// body and lets Answer build the reply under the same lock that guards the seeded catalogue.
    /// It turns any exception into a status-500 fault: soap:Client for FaultException and
    /// soap:Server otherwise. An unknown language faults only when a matching entry has to be
    /// named, and Answer's ToList builds the items before the lock is released.
    /// </summary>
    public sealed class WebStampServer : IDisposable {
        public const string Namespace = "https://ws.sso.post.ch/business/soap_v3/literal/user/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = Namespace;

        /// <summary>An entry of the catalogue: its number, its names by language and, for
        /// product lists, the customer type (pk or gk).</summary>
        sealed class Entry {
            public int Id;
            public Dictionary<string, string> Names;
            public string CustomerType;
        }

        readonly object oLock = new object();
        readonly HashSet<string> oApplications = new HashSet<string>();
        readonly List<Entry> oMedias = new List<Entry>(), oZones = new List<Entry>(), oProductLists = new List<Entry>();
        readonly List<DateTime> oPickupDates = new List<DateTime>();
        HttpListener listener;

        /// <summary>The endpoint URL, set by Start.</summary>
        public string Url { get; private set; }

        public void AddApplication(string cKey) {
            lock (oLock) oApplications.Add(cKey);
        }

        static Entry Named(int nId, string cDe, string cFr, string cIt, string cCustomerType = null) {
            return new Entry { Id = nId, CustomerType = cCustomerType, Names = new Dictionary<string, string> { { "de", cDe }, { "fr", cFr }, { "it", cIt } } };
        }

        public void AddMedia(int nId, string cDe, string cFr, string cIt) {
            lock (oLock) oMedias.Add(Named(nId, cDe, cFr, cIt));
        }

        public void AddZone(int nId, string cDe, string cFr, string cIt) {
            lock (oLock) oZones.Add(Named(nId, cDe, cFr, cIt));
        }

        public void AddPickupDate(DateTime dDate) {
            lock (oLock) oPickupDates.Add(dDate.Date);
        }

        public void AddProductList(int nId, string cCustomerType, string cDe, string cFr, string cIt) {
            lock (oLock) oProductLists.Add(Named(nId, cDe, cFr, cIt, cCustomerType));
        }

        /// <summary>Listens on 127.0.0.1 at the port given, or at a free one for 0.</summary>
        public void Start(int nPort = 0) {
            if (nPort == 0) {
                var oProbe = new TcpListener(IPAddress.Loopback, 0);
                oProbe.Start();
                nPort = ((IPEndPoint)oProbe.LocalEndpoint).Port;
                oProbe.Stop();
            }
            string cPrefix = "http://127.0.0.1:" + nPort + "/";
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(cPrefix);
            this.listener.Start();
            this.Url = cPrefix + "soap_v3";
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Dispose() {
            HttpListener oListener = this.listener;
            this.listener = null;
            if (oListener != null) {
                oListener.Close();
            }
        }

        void Serve() {
            HttpListener oListener = this.listener;
            while (oListener != null && oListener.IsListening) {
                HttpListenerContext oContext;
                try {
                    oContext = oListener.GetContext();
                } catch (Exception) {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => this.Handle(oContext));
            }
        }

        void Handle(HttpListenerContext oContext) {
            XElement oReply;
            int nStatus = 200;
            try {
                XDocument oRequest;
                using (var oReader = new StreamReader(oContext.Request.InputStream, Encoding.UTF8)) {
                    oRequest = XDocument.Load(oReader);
                }
                oReply = this.Answer(oRequest.Root.Element(Soap + "Body").Elements().First());
            } catch (Exception e) {
                nStatus = 500;
                oReply = new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:" + (e is FaultException ? "Client" : "Server")),
                    new XElement("faultstring", e.Message));
            }
            var oEnvelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", oReply));
            byte[] aBody = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + oEnvelope.ToString(SaveOptions.DisableFormatting));
            HttpListenerResponse oResponse = oContext.Response;
            oResponse.StatusCode = nStatus;
            oResponse.ContentType = "text/xml; charset=utf-8";
            oResponse.ContentLength64 = aBody.Length;
            oResponse.OutputStream.Write(aBody, 0, aBody.Length);
            oResponse.Close();
        }

        /// <summary>A fault the caller caused (soap:Client).</summary>
        sealed class FaultException : Exception {
            public FaultException(string cMessage) : base(cMessage) { }
        }

        XElement Answer(XElement oRequest) {
            string cRequest = oRequest.Name.LocalName;
            if (oRequest.Name.Namespace != Ns || !cRequest.EndsWith("_request")) {
                throw new FaultException("Unknown request " + cRequest);
            }
            string cOperation = cRequest.Substring(0, cRequest.Length - "_request".Length);
            XElement oIdentification = oRequest.Element("identification");
            string cApplication = (string)oIdentification?.Element("application");
            string cLanguage = (string)oIdentification?.Element("language") ?? "de";
            lock (oLock) {
                if (cApplication == null || !oApplications.Contains(cApplication)) {
                    throw new FaultException("Invalid application key");
                }
                IEnumerable<XElement> oItems;
                switch (cOperation) {
                    case "get_medias":
                        oItems = Items(oMedias, cLanguage);
                        break;
                    case "get_zones":
                        oItems = Items(oZones, cLanguage);
                        break;
                    case "get_pickup_dates":
                        oItems = oPickupDates.OrderBy(d => d).Select(d => new XElement("item", new XElement("date", d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
                        break;
                    case "get_product_lists":
                        string cCustomerType = (string)oRequest.Element("customer_type");
                        oItems = Items(oProductLists.Where(e => cCustomerType == null || e.CustomerType == cCustomerType), cLanguage);
                        break;
                    default:
                        throw new FaultException("Operation " + cOperation + " is not offered");
                }
                return new XElement(Ns + (cOperation + "_response"), oItems.ToList());
            }
        }

        static IEnumerable<XElement> Items(IEnumerable<Entry> oEntries, string cLanguage) {
            return oEntries.Select(e => {
                if (!e.Names.TryGetValue(cLanguage, out string cName)) {
                    throw new FaultException("Unknown language " + cLanguage);
                }
                var oItem = new XElement("item", new XElement("id", e.Id), new XElement("name", cName));
                if (e.CustomerType != null) {
                    oItem.Add(new XElement("customer_type", e.CustomerType));
                }
                return oItem;
            });
        }
    }
}
