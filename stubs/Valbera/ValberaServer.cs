// Stand-in for the VALBERA digital-pen form server that selriro_valbera talks to: its form web
// service (RPC/encoded SOAP at /soap/IFmsWsService), its FormMaker print service (/soap/IFormMakerService,
// printFormById) and the HTTP file store (folder listings and downloads at the root) where printed
// .ps and .pdf files appear. It keeps the users, documents (forms with their areas) and pen pages it
// is given, answers from them, and draws what it prints from the form's areas and the data sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Valbera.StandIn {
    /// <summary>A field of a form: where it lies on which page (mm from the top left), and, when
    /// VData is set, the name of the variable data that printing fills into it.</summary>
    public sealed class Area {
        public string Name;
        public int PagePosition = 1;
        public double X, Y, Width = 40, Height = 8;
        public string Type = "text";
        public string VData;
    }

    public sealed class Document {
        public int DocId;
        public string Name;
        public int Pages = 1;
        public List<Area> Areas = new List<Area>();
    }

    public sealed class Field {
        public string Name;
        public string Value;
        public double Confidence = 1.0;
        public string ValidatedValue;
    }

    /// <summary>A page written with a digital pen: the page of a printed book of a document.</summary>
    public sealed class Page {
        public string OSId;
        public string PageId;
        public string AnotoId;
        public int DocId;
        public string BookNumber;
        public int PagePosition = 1;
        public string PenId;
        public DateTime Date;
        public bool Extracted;
        public bool Deleted;
        public List<Field> Fields = new List<Field>();
    }

    public sealed class ValberaServer : IDisposable {
        public const string FormNamespace = "urn:FmsWsServiceIntf-IFmsWsService";
        public const string PrintNamespace = "urn:FormMakerServiceIntf-IFormMakerService";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string SessionCookie = "VALBERASESSION";

        readonly object oLock = new object();
        readonly Dictionary<string, string> users = new Dictionary<string, string>();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        readonly List<Document> documents = new List<Document>();
        readonly List<Page> pages = new List<Page>();
        HttpListener listener;
        int nFileNo;

        readonly bool bOwnFolder;

        /// <summary>Without a storage folder it makes a temporary one, which Dispose removes.</summary>
        public ValberaServer(string storageFolder = null) {
            this.bOwnFolder = storageFolder == null;
            this.StorageFolder = storageFolder ?? Path.Combine(Path.GetTempPath(), "valbera-store-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.StorageFolder);
        }

        public string StorageFolder { get; private set; }
        public int Port { get; private set; }
        public string StorageUrl { get { return "http://127.0.0.1:" + this.Port + "/"; } }
        public string FormServiceUrl { get { return this.StorageUrl + "soap/IFmsWsService"; } }
        public string PrintServiceUrl { get { return this.StorageUrl + "soap/IFormMakerService"; } }

        public void AddUser(string login, string password) {
            lock (this.oLock) { this.users[login] = password; }
        }
        public Document AddDocument(int docId, string name, int pageCount, params Area[] areas) {
            var oDoc = new Document { DocId = docId, Name = name, Pages = pageCount, Areas = areas.ToList() };
            lock (this.oLock) { this.documents.Add(oDoc); }
            return oDoc;
        }
        /// <summary>Adds a pen page; namesAndValues alternate field name and value.</summary>
        public Page AddPage(string osId, int docId, string bookNumber, int pagePosition, string penId, DateTime date, params string[] namesAndValues) {
            var oPage = new Page { OSId = osId, DocId = docId, BookNumber = bookNumber, PagePosition = pagePosition, PenId = penId, Date = date };
            lock (this.oLock) {
                oPage.PageId = (this.pages.Count + 1).ToString(CultureInfo.InvariantCulture);
                oPage.AnotoId = "70.0." + docId + "." + pagePosition;
                for (int i = 0; i + 1 < namesAndValues.Length; i += 2) {
                    oPage.Fields.Add(new Field { Name = namesAndValues[i], Value = namesAndValues[i + 1] });
                }
                this.pages.Add(oPage);
            }
            return oPage;
        }

        /// <summary>Listens on 127.0.0.1 at the given port, or at a free one when port is 0.</summary>
        public void Start(int port = 0) {
            if (port == 0) {
                var oProbe = new TcpListener(IPAddress.Loopback, 0);
                oProbe.Start();
                port = ((IPEndPoint)oProbe.LocalEndpoint).Port;
                oProbe.Stop();
            }
            this.Port = port;
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(this.StorageUrl);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }
        public void Dispose() {
            if (this.listener != null) {
                this.listener.Close();
                this.listener = null;
            }
            if (this.bOwnFolder && Directory.Exists(this.StorageFolder)) {
                Directory.Delete(this.StorageFolder, true);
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
            HttpListenerResponse oResponse = oContext.Response;
            try {
                string cPath = oContext.Request.Url.AbsolutePath;
                if (oContext.Request.HttpMethod == "POST" && cPath == "/soap/IFmsWsService") {
                    this.Soap(oContext, FormNamespace);
                } else if (oContext.Request.HttpMethod == "POST" && cPath == "/soap/IFormMakerService") {
                    this.Soap(oContext, PrintNamespace);
                } else if (oContext.Request.HttpMethod == "GET") {
                    this.FileStore(oContext, Uri.UnescapeDataString(cPath).Trim('/'));
                } else {
                    oResponse.StatusCode = 405;
                }
            } catch (Exception e) {
                try {
                    this.Fault(oResponse, "soap:Server", e.Message);
                } catch (Exception) {
                }
            } finally {
                oResponse.Close();
            }
        }

        static void Write(HttpListenerResponse oResponse, string cType, byte[] aBody) {
            oResponse.ContentType = cType;
            oResponse.ContentLength64 = aBody.Length;
            oResponse.OutputStream.Write(aBody, 0, aBody.Length);
        }

        // ---- file store: "/<folder>" lists the folder, "/<folder>/<file>" downloads the file ----
        void FileStore(HttpListenerContext oContext, string cRelative) {
            string[] aParts = cRelative.Split('/');
            if (cRelative == string.Empty || aParts.Length > 2 || aParts.Any(p => p == ".." || p == "." || p == string.Empty)) {
                oContext.Response.StatusCode = 404;
                return;
            }
            string cLocal = Path.Combine(this.StorageFolder, Path.Combine(aParts));
            if (aParts.Length == 1 && Directory.Exists(cLocal)) {
                var oHtml = new StringBuilder("<HTML><HEAD><TITLE>Index of /" + aParts[0] + "</TITLE></HEAD><BODY>\n<H1>Index of /" + aParts[0] + "</H1>\n");
                foreach (string cFile in Directory.GetFiles(cLocal).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal)) {
                    oHtml.Append("<A HREF=\"/" + aParts[0] + "/" + cFile + "\">" + cFile + "</A><BR>\n");
                }
                oHtml.Append("</BODY></HTML>\n");
                Write(oContext.Response, "text/html", Encoding.ASCII.GetBytes(oHtml.ToString()));
            } else if (aParts.Length == 2 && File.Exists(cLocal)) {
                string cExt = Path.GetExtension(cLocal).ToLowerInvariant();
                Write(oContext.Response, cExt == ".pdf" ? "application/pdf" : cExt == ".ps" ? "application/postscript" : "application/octet-stream", File.ReadAllBytes(cLocal));
            } else {
                oContext.Response.StatusCode = 404;
            }
        }

        // ---- SOAP, RPC/encoded: the operation is the Body's first element, its children the parameters ----
        void Soap(HttpListenerContext oContext, string cNamespace) {
            var oRequest = new XmlDocument { XmlResolver = null };
            using (var oReader = new StreamReader(oContext.Request.InputStream, Encoding.UTF8)) {
                oRequest.LoadXml(oReader.ReadToEnd());
            }
            var oNs = new XmlNamespaceManager(oRequest.NameTable);
            oNs.AddNamespace("soap", SoapNs);
            XmlElement oCall = oRequest.SelectSingleNode("/soap:Envelope/soap:Body/*", oNs) as XmlElement;
            if (oCall == null || oCall.NamespaceURI != cNamespace) {
                this.Fault(oContext.Response, "soap:Client", "No operation of " + cNamespace + " in the request");
                return;
            }
            var oArgs = new Dictionary<string, string>();
            foreach (XmlNode oArg in oCall.ChildNodes) {
                if (oArg is XmlElement) {
                    oArgs[oArg.LocalName] = oArg.InnerText;
                }
            }
            Cookie oCookie = oContext.Request.Cookies[SessionCookie];
            object oResult;
            bool bVoid = false;
            lock (this.oLock) {
                string cLogin = null;
                if (oCookie != null) {
                    this.sessions.TryGetValue(oCookie.Value, out cLogin);
                }
                var oRun = new Call(this, oArgs, cLogin, oContext.Request.Url);
                switch (cNamespace == PrintNamespace ? "print:" + oCall.LocalName : oCall.LocalName) {
                    case "LogUser":
                        bool bOk = this.users.TryGetValue(oRun.S("Login"), out string cPassword) && cPassword == oRun.S("Password");
                        if (bOk) {
                            string cSession = Guid.NewGuid().ToString("N");
                            this.sessions[cSession] = oRun.S("Login");
                            oContext.Response.Headers.Add("Set-Cookie", SessionCookie + "=" + cSession + "; Path=/");
                        }
                        oResult = bOk;
                        break;
                    case "Logout":
                        if (oCookie != null) {
                            this.sessions.Remove(oCookie.Value);
                        }
                        oResult = null;
                        bVoid = true;
                        break;
                    case "ListDocuments": oResult = oRun.ListDocuments(); break;
                    case "ListPages3": oResult = oRun.ListPages3(); break;
                    case "ExtractPageData": oResult = oRun.ExtractPageData(); break;
                    case "ExtractDocumentAreas": oResult = oRun.ExtractDocumentAreas(false); break;
                    case "ExtractDocumentAreasOsType": oResult = oRun.ExtractDocumentAreas(true); break;
                    case "ExtractPageBackground": oResult = oRun.ExtractPageBackground(); break;
                    case "SetExtracted": oResult = oRun.SetExtracted(); break;
                    case "DeletePage": oResult = oRun.DeletePage(); break;
                    case "ImportValidation": oResult = oRun.ImportValidation(); break;
                    case "PrintToPdf": oResult = oRun.PrintToPdf(); break;
                    case "print:printFormById": oResult = oRun.PrintFormById(); break;
                    default:
                        this.Fault(oContext.Response, "soap:Client", "Operation " + oCall.LocalName + " is not offered by this stand-in");
                        return;
                }
            }
            var oBody = new StringBuilder();
            oBody.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + SoapNs + "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            oBody.Append("<SOAP-ENV:Body SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><NS1:" + oCall.LocalName + "Response xmlns:NS1=\"" + cNamespace + "\">");
            if (!bVoid) {
                bool bBool = oResult is bool;
                string cValue = bBool ? XmlConvert.ToString((bool)oResult) : (string)oResult;
                oBody.Append("<return xsi:type=\"xsd:" + (bBool ? "boolean" : "string") + "\">" + Escape(cValue) + "</return>");
            }
            oBody.Append("</NS1:" + oCall.LocalName + "Response></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            Write(oContext.Response, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(oBody.ToString()));
        }

        static string Escape(string cText) {
            return System.Security.SecurityElement.Escape(cText);
        }

        void Fault(HttpListenerResponse oResponse, string cCode, string cMessage) {
            oResponse.StatusCode = 500;
            string cBody = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + SoapNs + "\"><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>" + cCode.Replace("soap:", "SOAP-ENV:") + "</faultcode><faultstring>" + Escape(cMessage) + "</faultstring></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>";
            Write(oResponse, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(cBody));
        }

        /// <summary>One operation call: its arguments, the logged-in user, and the answers built from the store.</summary>
        sealed class Call {
            readonly ValberaServer oServer;
            readonly Dictionary<string, string> args;
            readonly string cLogin;
            readonly Uri oUrl;

            public Call(ValberaServer oServer, Dictionary<string, string> args, string cLogin, Uri oUrl) {
                this.oServer = oServer;
                this.args = args;
                this.cLogin = cLogin;
                this.oUrl = oUrl;
            }

            public string S(string cName) {
                return this.args.TryGetValue(cName, out string c) ? c : string.Empty;
            }
            int I(string cName) { return XmlConvert.ToInt32(this.S(cName)); }
            bool B(string cName) { return XmlConvert.ToBoolean(this.S(cName)); }
            DateTime D(string cName) { return XmlConvert.ToDateTime(this.S(cName), XmlDateTimeSerializationMode.Local); }

            static string Result(int nCode, string cMessage, params object[] content) {
                var oResult = new XElement("result", new XElement("Error", new XAttribute("code", nCode), new XAttribute("message", cMessage)), content);
                return oResult.ToString(SaveOptions.DisableFormatting);
            }
            static string Ok(params object[] content) { return Result(0, string.Empty, content); }

            /// <summary>Null when the caller may go on, else the error answer to send.</summary>
            string Refused(string cOutFormat = "XML") {
                if (this.cLogin == null) {
                    return Result(1, "Not logged in");
                }
                if (cOutFormat != "XML") {
                    return Result(3, "Output format " + cOutFormat + " is not supported");
                }
                return null;
            }
            Page FindPage(string cOSId) {
                return this.oServer.pages.FirstOrDefault(p => p.OSId == cOSId && !p.Deleted);
            }
            Document FindDocument(int nDocId) {
                return this.oServer.documents.FirstOrDefault(d => d.DocId == nDocId);
            }

            public string ListDocuments() {
                return this.Refused(this.S("OutFormat")) ?? Ok(this.oServer.documents.Select(d =>
                    new XElement("doc", new XAttribute("docId", d.DocId), new XAttribute("docName", d.Name), new XAttribute("pages", d.Pages),
                        Enumerable.Range(1, d.Pages).Select(n => new XElement("part", new XAttribute("pagePosition", n))))).ToArray());
            }

            /// <summary>DataExtracted: 0 pages not yet extracted, 1 extracted ones, anything else all.</summary>
            public string ListPages3() {
                string cRefused = this.Refused(this.S("OutFormat"));
                if (cRefused != null) {
                    return cRefused;
                }
                int nExtracted = this.I("DataExtracted");
                DateTime dFrom = this.D("DateFrom"), dUntil = this.D("DateUntil");
                IEnumerable<Page> oPages = this.oServer.pages.Where(p => !p.Deleted && p.Date >= dFrom && p.Date <= dUntil
                    && (nExtracted == 0 ? !p.Extracted : nExtracted == 1 ? p.Extracted : true));
                if (this.B("Sorted")) {
                    oPages = oPages.OrderBy(p => p.Date).ThenBy(p => p.OSId, StringComparer.Ordinal);
                }
                return Ok(oPages.Select(p => new XElement("page", new XAttribute("OSId", p.OSId), new XAttribute("pageId", p.PageId),
                    new XAttribute("anotoId", p.AnotoId), new XAttribute("docId", p.DocId), new XAttribute("bookNumber", p.BookNumber),
                    new XAttribute("pagePosition", p.PagePosition), new XAttribute("penId", p.PenId ?? string.Empty),
                    new XAttribute("date", p.Date.ToString("s", CultureInfo.InvariantCulture)), new XAttribute("extracted", p.Extracted))).ToArray());
            }

            public string ExtractPageData() {
                string cRefused = this.Refused(this.S("OutFormat"));
                if (cRefused != null) {
                    return cRefused;
                }
                Page oPage = this.FindPage(this.S("OSId"));
                if (oPage == null) {
                    return Result(2, "Page " + this.S("OSId") + " not found");
                }
                bool bValidated = this.B("Validated");
                var oContent = new List<object> {
                    new XElement("Version", new XAttribute("number", "1")),
                    new XElement("PageInfo", new XAttribute("docId", oPage.DocId), new XAttribute("bookNumber", oPage.BookNumber),
                        new XAttribute("pagePosition", oPage.PagePosition), new XAttribute("penId", oPage.PenId ?? string.Empty),
                        new XAttribute("date", oPage.Date.ToString("s", CultureInfo.InvariantCulture)))
                };
                if (this.B("Picture")) {
                    Document oDoc = this.FindDocument(oPage.DocId);
                    string cSvg = oDoc == null ? string.Empty : Drawing.Svg(oDoc, oPage.PagePosition, Values(oPage, bValidated));
                    oContent.Add(new XElement("Picture", new XAttribute("format", "svg"), Convert.ToBase64String(Encoding.UTF8.GetBytes(cSvg))));
                }
                oContent.Add(new XElement("Data", oPage.Fields.Select(f => {
                    bool bUseValidated = bValidated && f.ValidatedValue != null;
                    return new XElement("OSDATA", new XAttribute("Name", f.Name), new XAttribute("Value", bUseValidated ? f.ValidatedValue : f.Value),
                        new XAttribute("confidence", f.Confidence.ToString("0.0##", CultureInfo.InvariantCulture)), new XAttribute("tag", string.Empty),
                        new XAttribute("validated", bUseValidated), new XAttribute("dynamicData", false));
                })));
                if (this.B("setExtracted")) {
                    oPage.Extracted = true;
                }
                return Ok(oContent.ToArray());
            }

            static Dictionary<string, string> Values(Page oPage, bool bValidated) {
                var oValues = new Dictionary<string, string>();
                foreach (Field f in oPage.Fields) {
                    oValues[f.Name] = bValidated && f.ValidatedValue != null ? f.ValidatedValue : f.Value;
                }
                return oValues;
            }

            /// <summary>The form's areas per page; with bOsType a flat list by their type.</summary>
            public string ExtractDocumentAreas(bool bOsType) {
                string cRefused = this.Refused(this.S("OutFormat"));
                if (cRefused != null) {
                    return cRefused;
                }
                Document oDoc = this.FindDocument(this.I("docId"));
                if (oDoc == null) {
                    return Result(2, "Document " + this.S("docId") + " not found");
                }
                Func<Area, XElement> fArea = a => new XElement("area", new XAttribute("name", a.Name), new XAttribute(bOsType ? "osType" : "type", a.Type),
                    new XAttribute("page", a.PagePosition), new XAttribute("x", a.X), new XAttribute("y", a.Y), new XAttribute("width", a.Width),
                    new XAttribute("height", a.Height), a.VData == null ? null : new XAttribute("vdata", a.VData));
                if (bOsType) {
                    return Ok(new XElement("areas", new XAttribute("docId", oDoc.DocId), oDoc.Areas.OrderBy(a => a.Type).Select(fArea)));
                }
                return Ok(new XElement("areas", new XAttribute("docId", oDoc.DocId), Enumerable.Range(1, oDoc.Pages).Select(n =>
                    new XElement("page", new XAttribute("number", n), oDoc.Areas.Where(a => a.PagePosition == n).Select(fArea)))));
            }

            public string ExtractPageBackground() {
                string cRefused = this.Refused();
                if (cRefused != null) {
                    return cRefused;
                }
                Document oDoc = this.FindDocument(this.I("docId"));
                int nPage = this.I("pagePosition");
                if (oDoc == null || nPage < 1 || nPage > oDoc.Pages) {
                    return Result(2, "Page " + nPage + " of document " + this.S("docId") + " not found");
                }
                string cSvg = Drawing.Svg(oDoc, nPage, new Dictionary<string, string>());
                return Ok(new XElement("Background", new XAttribute("docId", oDoc.DocId), new XAttribute("pagePosition", nPage),
                    new XAttribute("format", "svg"), Convert.ToBase64String(Encoding.UTF8.GetBytes(cSvg))));
            }

            public string SetExtracted() {
                string cRefused = this.Refused();
                if (cRefused != null) {
                    return cRefused;
                }
                Page oPage = this.FindPage(this.S("OsId"));
                if (oPage == null) {
                    return Result(2, "Page " + this.S("OsId") + " not found");
                }
                oPage.Extracted = this.B("Value");
                return Ok(new XElement("page", new XAttribute("OSId", oPage.OSId), new XAttribute("extracted", oPage.Extracted)));
            }

            public string DeletePage() {
                string cRefused = this.Refused();
                if (cRefused != null) {
                    return cRefused;
                }
                Page oPage = this.FindPage(this.S("OSId"));
                if (oPage == null) {
                    return Result(2, "Page " + this.S("OSId") + " not found");
                }
                oPage.Deleted = true;
                return Ok(new XElement("page", new XAttribute("OSId", oPage.OSId), new XAttribute("deleted", true)));
            }

            /// <summary>Takes Data/OSDATA name and value pairs as the page's validated values.</summary>
            public string ImportValidation() {
                string cRefused = this.Refused();
                if (cRefused != null) {
                    return cRefused;
                }
                Page oPage = this.FindPage(this.S("PageId"));
                if (oPage == null) {
                    return Result(2, "Page " + this.S("PageId") + " not found");
                }
                var oXml = new XmlDocument { XmlResolver = null };
                try {
                    oXml.LoadXml(this.S("validationXml"));
                } catch (XmlException e) {
                    return Result(3, "Validation XML: " + e.Message);
                }
                XmlNodeList oNodes = oXml.SelectNodes("/Data/OSDATA");
                foreach (XmlElement oNode in oNodes) {
                    string cName = oNode.GetAttribute("name");
                    Field oField = oPage.Fields.FirstOrDefault(f => f.Name == cName);
                    if (oField == null) {
                        oField = new Field { Name = cName, Value = string.Empty };
                        oPage.Fields.Add(oField);
                    }
                    oField.ValidatedValue = oNode.GetAttribute("value");
                }
                return Ok(new XElement("Validation", new XAttribute("OSId", oPage.OSId), new XAttribute("fields", oNodes.Count)));
            }

            /// <summary>Prints the document's pages for a book to PDF, with the pens' data when asked.</summary>
            public string PrintToPdf() {
                string cRefused = this.Refused();
                if (cRefused != null) {
                    return cRefused;
                }
                Document oDoc = this.FindDocument(this.I("docId"));
                if (oDoc == null) {
                    return Result(2, "Document " + this.S("docId") + " not found");
                }
                string cBook = this.S("bookId");
                bool bData = this.B("data");
                var oPages = new List<Dictionary<string, string>>();
                for (int n = 1; n <= oDoc.Pages; n++) {
                    var oValues = new Dictionary<string, string>();
                    if (bData) {
                        foreach (Page p in this.oServer.pages.Where(p => !p.Deleted && p.DocId == oDoc.DocId && p.BookNumber == cBook && p.PagePosition == n)) {
                            foreach (var kv in Values(p, true)) {
                                oValues[kv.Key] = kv.Value;
                            }
                        }
                    }
                    oPages.Add(oValues);
                }
                string cFile = this.Store(this.cLogin + "pdf", oDoc.DocId + "_" + cBook + "_{0}.pdf", Drawing.Pdf(oDoc, oPages));
                return Ok(new XElement("PdfDocument", new XAttribute("docId", oDoc.DocId), new XAttribute("bookId", cBook), new XAttribute("pages", oDoc.Pages),
                    new XAttribute("url", "http://" + this.oUrl.Authority + "/" + cFile)));
            }

            /// <summary>FormMaker: prints numberOfCopies of the form with its variable data to
            /// "&lt;user&gt;print/&lt;prefix&gt;_&lt;n&gt;.ps" in the file store. URL names the form server the
            /// print service reads the form from; here that is this same store.</summary>
            public string PrintFormById() {
                if (!this.oServer.users.TryGetValue(this.S("user"), out string cPassword) || cPassword != this.S("password")) {
                    return Result(1, "Login failed for " + this.S("user"));
                }
                Document oDoc = this.FindDocument(this.I("formId"));
                if (oDoc == null) {
                    return Result(2, "Form " + this.S("formId") + " not found");
                }
                int nCopies = this.I("numberOfCopies");
                var oCopies = new Dictionary<int, Dictionary<string, string>>();
                string cVariableData = this.S("variableData");
                if (cVariableData != string.Empty) {
                    var oXml = new XmlDocument { XmlResolver = null };
                    try {
                        oXml.LoadXml(cVariableData);
                    } catch (XmlException e) {
                        return Result(3, "Variable data: " + e.Message);
                    }
                    foreach (XmlElement oValue in oXml.SelectNodes("/variabledatas/variabledataname/variabledatavalue")) {
                        int nCopy = XmlConvert.ToInt32(oValue.GetAttribute("copynumber"));
                        if (!oCopies.ContainsKey(nCopy)) {
                            oCopies[nCopy] = new Dictionary<string, string>();
                        }
                        oCopies[nCopy][((XmlElement)oValue.ParentNode).GetAttribute("name")] = oValue.GetAttribute("value");
                    }
                }
                var oPages = new List<Dictionary<string, string>>();
                for (int nCopy = 1; nCopy <= nCopies; nCopy++) {
                    for (int n = 1; n <= oDoc.Pages; n++) {
                        var oValues = new Dictionary<string, string>();
                        if (oCopies.TryGetValue(nCopy, out Dictionary<string, string> oData)) {
                            foreach (Area a in oDoc.Areas.Where(a => a.PagePosition == n && a.VData != null && oData.ContainsKey(a.VData))) {
                                oValues[a.Name] = oData[a.VData];
                            }
                        }
                        oPages.Add(oValues);
                    }
                }
                string cFile = this.Store(this.S("user") + "print", this.S("prefix") + "_{0}.ps", Drawing.PostScript(oDoc, oPages));
                return Ok(new XElement("job", new XAttribute("formId", oDoc.DocId), new XAttribute("copies", nCopies), new XAttribute("file", Path.GetFileName(cFile))));
            }

            /// <summary>Writes into a store folder under the first free number; returns "folder/file".</summary>
            string Store(string cFolder, string cNamePattern, byte[] aContent) {
                string cDir = Path.Combine(this.oServer.StorageFolder, cFolder);
                Directory.CreateDirectory(cDir);
                string cName = string.Format(CultureInfo.InvariantCulture, cNamePattern, ++this.oServer.nFileNo);
                File.WriteAllBytes(Path.Combine(cDir, cName), aContent);
                return cFolder + "/" + cName;
            }
        }
    }
}
