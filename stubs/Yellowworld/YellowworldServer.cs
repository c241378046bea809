// Stand-in for the yellowworld B2B e-bill web services (BillerDownloadServices, UploadInvoice,
// DownloadInvoice), which can't be reached from here: a small SOAP 1.1 document/literal server on
// 127.0.0.1 for the operations that brilefen.Yellowbill calls. It checks each request's wsa:To
// against the service's logical address, its wsse:UsernameToken against the users it is given and
// its wsu:Timestamp, keeps the invoices, PDFs, process protocols and registrations that it is
// seeded with or sent, and answers the lists and documents from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Yellowworld
{
    /// <summary>
    /// One file the server keeps: an invoice, its PDF, a process protocol or a registration of a
    /// biller ID or e-bill account ID, current or archived.
    /// </summary>
    public class StoredFile
    {
        public string Owner;
        public string Kind;
        public DateTime Date;
        public string FileType;
        public string Filename;
        public byte[] Data;
        public bool Archived;
        public string TransactionID;
        public string ProcessingState;
    }

    public class YellowworldServer : IDisposable
    {
        public const string Namespace = "http://www.yellowworld.ch";
        public const string DefaultAddress = "https://ebill.yellowworld.ch/B2BWebServices/";
        public const string Invoice = "Invoice", Pdf = "PDF", ProcessProtocol = "ProcessProtocol", Registration = "Registration";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string AddressingNamespace = "http://schemas.xmlsoap.org/ws/2004/03/addressing";
        private const string SecextNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string UtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        private static readonly Dictionary<string, string[]> Operations = new Dictionary<string, string[]>
        {
            { "BillerDownloadServices", new[] { "GetInvoiceList", "GetInvoice", "GetProcessProtocolList", "GetProcessProtocol", "GetRegistrationList", "GetRegistration" } },
            { "UploadInvoice", new[] { "UploadFilesReport" } },
            { "DownloadInvoice", new[] { "GetOpenList", "GetArchiveList", "GetInvoices", "GetInvoicesArchive", "GetPDF", "GetPDFArchive" } },
        };

        private readonly Dictionary<string, string> users;
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;

        /// <summary>
        /// Everything the server keeps; lock it to read it while the server runs.
        /// </summary>
        public readonly List<StoredFile> Files = new List<StoredFile>();

        /// <summary>
        /// The logical address that requests must name as wsa:To (followed by the service name and
        /// ".asmx"); the client's Destination properties.
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Where the services are reached (followed by the service name and ".asmx"); the client's
        /// Via properties.
        /// </summary>
        public string Url { get; private set; }

        public YellowworldServer(IDictionary<string, string> users, int port = 0, string address = DefaultAddress)
        {
            this.users = new Dictionary<string, string>(users);
            Address = address.EndsWith("/") ? address : address + "/";
            if (port == 0)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/B2BWebServices/";
            listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "Yellowworld" };
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public void Add(string owner, string kind, DateTime date, string filename, byte[] data, bool archived = false)
        {
            lock (Files)
                Files.Add(new StoredFile { Owner = owner, Kind = kind, Date = date, FileType = Path.GetExtension(filename).TrimStart('.').ToUpperInvariant(), Filename = filename, Data = data, Archived = archived });
        }

        /// <summary>
        /// Adds every file under folder laid out as ID/[Archive/]Kind/yyyy-MM-dd/file.
        /// </summary>
        public void Load(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                string[] parts = file.Substring(folder.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                bool archived = parts.Length == 5 && parts[1] == "Archive";
                if (parts.Length != (archived ? 5 : 4))
                    throw new InvalidDataException(file + ": not ID/[Archive/]Kind/yyyy-MM-dd/file");
                DateTime date = DateTime.ParseExact(parts[parts.Length - 2], "yyyy-MM-dd", null);
                Add(parts[0], parts[parts.Length - 3], date, parts[parts.Length - 1], File.ReadAllBytes(file), archived);
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string service = Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath);
            byte[] answer;
            int status = 200;
            if (context.Request.HttpMethod != "POST" || !Operations.ContainsKey(service))
            {
                status = 404;
                answer = Encoding.UTF8.GetBytes("No such service: " + context.Request.Url.AbsolutePath);
            }
            else
            {
                try
                {
                    XmlDocument request = new XmlDocument();
                    request.Load(context.Request.InputStream);
                    answer = Envelope(writer => Answer(service, request, writer));
                }
                catch (SoapFault fault)
                {
                    status = 500;
                    answer = Envelope(writer => WriteFault(writer, fault.Code, fault.Message));
                }
                catch (Exception e)
                {
                    status = 500;
                    answer = Envelope(writer => WriteFault(writer, "soap:Server", e.Message));
                }
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private void Answer(string service, XmlDocument request, XmlWriter writer)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soap", SoapNamespace);
            ns.AddNamespace("wsa", AddressingNamespace);
            ns.AddNamespace("wsse", SecextNamespace);
            ns.AddNamespace("wsu", UtilityNamespace);
            ns.AddNamespace("y", Namespace);

            string to = Text(request, "/soap:Envelope/soap:Header/wsa:To", ns);
            if (to != Address + service + ".asmx")
                throw new SoapFault("soap:Client", "Destination unreachable: the message is addressed to '" + to + "', not to " + Address + service + ".asmx");
            XmlNode security = request.SelectSingleNode("/soap:Envelope/soap:Header/wsse:Security", ns);
            if (security == null)
                throw new SoapFault("soap:Client", "Security requirements are not satisfied: the message has no wsse:Security header");
            string expires = Text(security, "wsu:Timestamp/wsu:Expires", ns);
            if (expires == null || XmlConvert.ToDateTime(expires, XmlDateTimeSerializationMode.Utc) < DateTime.UtcNow)
                throw new SoapFault("soap:Client", "The message has expired or carries no timestamp");
            string username = Text(security, "wsse:UsernameToken/wsse:Username", ns);
            string password = Text(security, "wsse:UsernameToken/wsse:Password", ns);
            string known;
            // The password is compared verbatim with the user's, whatever the token's Type
            // attribute says, so a PasswordDigest token as defined by the WS-Security
            // UsernameToken Profile never authenticates against this stub; the token's Nonce and
            // Created are not read either.
            if (username == null || !users.TryGetValue(username, out known) || known != password)
                throw new SoapFault("soap:Client", "The security token could not be authenticated or authorized");

            XmlElement call = request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns) as XmlElement;
            if (call == null || call.NamespaceURI != Namespace || !Operations[service].Contains(call.LocalName))
                throw new SoapFault("soap:Client", service + " has no operation " + (call == null ? "(empty body)" : call.Name));

            writer.WriteStartElement(call.LocalName + "Response", Namespace);
            writer.WriteStartElement(call.LocalName + "Result", Namespace);
            string id = Text(call, "y:BillerID", ns) ?? Text(call, "y:eBillAccountID", ns);
            bool archived = Text(call, "y:ArchiveData", ns) == "true" || call.LocalName.EndsWith("Archive") || call.LocalName == "GetArchiveList";
            string date = Text(call, "y:DeliveryDate", ns) ?? Text(call, "y:CreateDate", ns);
            switch (call.LocalName)
            {
                case "GetInvoiceList":
                case "GetOpenList":
                case "GetArchiveList":
                    WriteReports(writer, Select(id, Invoice, archived, null));
                    break;
                case "GetProcessProtocolList":
                    WriteProtocolReports(writer, Select(id, ProcessProtocol, archived, null));
                    break;
                case "GetRegistrationList":
                    WriteProtocolReports(writer, Select(id, Registration, archived, null));
                    break;
                case "GetInvoice":
                case "GetInvoices":
                case "GetInvoicesArchive":
                    WriteFiles(writer, Select(id, Invoice, archived, date));
                    break;
                case "GetPDF":
                case "GetPDFArchive":
                    WriteFiles(writer, Select(id, Pdf, archived, date));
                    break;
                case "GetProcessProtocol":
                    WriteFiles(writer, Select(id, ProcessProtocol, archived, date));
                    break;
                case "GetRegistration":
                    WriteFiles(writer, Select(id, Registration, archived, date));
                    break;
                case "UploadFilesReport":
                    foreach (XmlNode invoice in call.SelectNodes("y:invoices/y:Invoice", ns))
                        WriteProcessed(writer, Upload(id, Text(invoice, "y:FileType", ns), Text(invoice, "y:TransactionID", ns), Text(invoice, "y:Data", ns)));
                    break;
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Keeps an uploaded invoice as the biller's, delivered now; an invoice without data or
        /// with a transaction ID that the biller has already used is rejected and not kept.
        /// </summary>
        private StoredFile Upload(string billerID, string fileType, string transactionID, string data)
        {
            StoredFile file = new StoredFile { Owner = billerID, Kind = Invoice, Date = DateTime.Now, FileType = fileType, TransactionID = transactionID, Filename = transactionID + "." + (fileType ?? "").ToLowerInvariant(), Data = Convert.FromBase64String(data ?? "") };
            lock (Files)
            {
                if (file.Data.Length == 0)
                    file.ProcessingState = "Rejected: the invoice has no data";
                else if (Files.Any(f => f.Owner == billerID && f.TransactionID != null && f.TransactionID == transactionID))
                    file.ProcessingState = "Rejected: transaction " + transactionID + " was already delivered";
                else
                {
                    file.ProcessingState = "Processed";
                    Files.Add(file);
                }
            }
            return file;
        }

        private List<StoredFile> Select(string owner, string kind, bool archived, string date)
        {
            DateTime? day = date == null ? (DateTime?)null : XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.RoundtripKind).Date;
            lock (Files)
                return Files.Where(f => f.Owner == owner && f.Kind == kind && f.Archived == archived && (day == null || f.Date.Date == day)).OrderBy(f => f.Date).ToList();
        }

        private static void WriteReports(XmlWriter writer, List<StoredFile> files)
        {
            foreach (var group in files.GroupBy(f => new { f.Date.Date, f.FileType }))
            {
                writer.WriteStartElement("Report", Namespace);
                writer.WriteElementString("DeliveryDate", Namespace, XmlConvert.ToString(group.Key.Date, XmlDateTimeSerializationMode.Unspecified));
                writer.WriteElementString("FileType", Namespace, group.Key.FileType);
                writer.WriteElementString("Count", Namespace, XmlConvert.ToString(group.Count()));
                writer.WriteEndElement();
            }
        }

        private static void WriteProtocolReports(XmlWriter writer, List<StoredFile> files)
        {
            foreach (StoredFile file in files)
            {
                writer.WriteStartElement("ProtocolReport", Namespace);
                writer.WriteElementString("CreateDate", Namespace, XmlConvert.ToString(file.Date, XmlDateTimeSerializationMode.RoundtripKind));
                writer.WriteElementString("FileType", Namespace, file.FileType);
                writer.WriteEndElement();
            }
        }

        private static void WriteFiles(XmlWriter writer, List<StoredFile> files)
        {
            foreach (StoredFile file in files)
            {
                writer.WriteStartElement("DownloadFile", Namespace);
                writer.WriteElementString("Data", Namespace, Convert.ToBase64String(file.Data));
                writer.WriteElementString("Filename", Namespace, file.Filename);
                writer.WriteEndElement();
            }
        }

        private static void WriteProcessed(XmlWriter writer, StoredFile file)
        {
            writer.WriteStartElement("ProcessedInvoice", Namespace);
            writer.WriteElementString("FileType", Namespace, file.FileType);
            writer.WriteElementString("SubmitDate", Namespace, XmlConvert.ToString(file.Date, XmlDateTimeSerializationMode.RoundtripKind));
            writer.WriteElementString("TransactionID", Namespace, file.TransactionID);
            writer.WriteElementString("ProcessingState", Namespace, file.ProcessingState);
            writer.WriteEndElement();
        }

        private static void WriteFault(XmlWriter writer, string code, string message)
        {
            writer.WriteStartElement("soap", "Fault", SoapNamespace);
            writer.WriteElementString("faultcode", code);
            writer.WriteElementString("faultstring", message);
            writer.WriteEndElement();
        }

        private static byte[] Envelope(Action<XmlWriter> body)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                writer.WriteStartElement("soap", "Body", SoapNamespace);
                body(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return stream.ToArray();
        }

        private static string Text(XmlNode node, string path, XmlNamespaceManager ns)
        {
            XmlNode found = node.SelectSingleNode(path, ns);
            return found == null ? null : found.InnerText;
        }

        private class SoapFault : Exception
        {
            public string Code;

            public SoapFault(string code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}
