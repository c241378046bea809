// Shared base of the bank stand-ins (stubs/Banks): the banks' servers that the comm module's jobs
// talk to can't be had here. A BankServer listens on 127.0.0.1 (a free port unless one is given) and
// speaks TLS with a certificate made for the run (openssl: self-signed for localhost, kept as PEM and
// PFX in its certificate folder and made again when it is near its end), so the jobs'
// https://localhost:PORT URLs reach it once the client trusts it (Mono: the PEM file in
// ~/.config/.mono/new-certs/Trust under the name <openssl x509 -subject_hash>.0). Each
// accepted connection goes to Serve: by default it reads HTTP/1.1 requests and answers them through
// Handle; a bank whose protocol isn't HTTP overrides Serve. Payment files a bank is sent are kept under
// <work folder>/received/; its downloads are computed from the files it is seeded with (<folder>): tables
// of ';'-separated lines (Table), bookings per account (Bookings, bookings/<account>.csv) and the files
// of its folders (Files).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Banks.StandIn {
    /// <summary>An HTTP request as a bank stand-in receives it.</summary>
    public sealed class BankRequest {
        public string Method;
        /// <summary>The path with its query, as sent (for example /ofx/ofx.cgi?x=1).</summary>
        public string Target;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        public string Path {
            get { int i = Target.IndexOf('?'); return i < 0 ? Target : Target.Substring(0, i); }
        }

        public string Query {
            get { int i = Target.IndexOf('?'); return i < 0 ? string.Empty : Target.Substring(i + 1); }
        }

        public string Header(string cName) {
            string c;
            return Headers.TryGetValue(cName, out c) ? c : null;
        }

        /// <summary>The body as UTF-8 text, without a byte order mark.</summary>
        public string Text {
            get { return Encoding.UTF8.GetString(Body).TrimStart('\uFEFF'); }
        }
    }

    /// <summary>An HTTP answer of a bank stand-in.</summary>
    public sealed class BankResponse {
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        /// <summary>A text answer, in the charset its content type names (UTF-8 when it names none).</summary>
        public static BankResponse Of(string cText, string cContentType = "text/plain; charset=utf-8", int nStatus = 200) {
            int i = cContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            var oEncoding = i < 0 ? Encoding.UTF8 : Encoding.GetEncoding(cContentType.Substring(i + 8).Trim());
            return new BankResponse { Status = nStatus, ContentType = cContentType, Body = oEncoding.GetBytes(cText ?? string.Empty) };
        }

        public BankResponse With(string cName, string cValue) {
            Headers.Add(new KeyValuePair<string, string>(cName, cValue));
            return this;
        }
    }

    public abstract class BankServer : IDisposable {
        /// <summary>ISO-8859-1, in which most banks' forms, answers and files are written.</summary>
        public static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        TcpListener listener;
        Thread thread;
        readonly HashSet<TcpClient> oClients = new HashSet<TcpClient>();
        readonly Random oCodes = new Random();
        volatile bool bStopping;

        /// <summary>The folder of seeded files.</summary>
        public string Folder { get; private set; }

        /// <summary>Where the received/ folder and the certificate go (default: Folder; set before Start).</summary>
        public string WorkFolder { get; set; }

        /// <summary>False serves plain HTTP/TCP (set before Start).</summary>
        public bool Tls { get; set; } = true;

        /// <summary>True asks each client for its certificate (any is taken; Serve finds it on the SslStream).</summary>
        protected bool ClientCertificates { get; set; }

        /// <summary>Where the certificate is kept (default: Folder; set before Start).</summary>
        public string CertificateFolder { get; set; }

        /// <summary>The certificate made for the run (set by Start when Tls).</summary>
        public X509Certificate2 Certificate { get; private set; }

        /// <summary>The certificate's PEM file, for a client that must trust it.</summary>
        public string CertificateFile { get; private set; }

        public int Port { get; private set; }

        /// <summary>The code last sent by SMS (SendCode).</summary>
        public string LastCode { get; private set; }

        /// <summary>https://localhost:PORT (http:// without Tls).</summary>
        public string Url {
            get { return (Tls ? "https" : "http") + "://localhost:" + Port; }
        }

        protected BankServer(string cFolder) {
            Folder = Path.GetFullPath(cFolder ?? Path.Combine(Path.GetTempPath(), "banks-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(Folder);
        }

        public void Start(int nPort = 0) {
            if (Tls) {
                MakeCertificate();
            }
            listener = new TcpListener(IPAddress.Loopback, nPort);
            // A fixed port is free again at once after a run, whatever connections of that run wait to close.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(Accept) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        void MakeCertificate() {
            string cFolder = CertificateFolder ?? WorkFolder ?? Folder;
            Directory.CreateDirectory(cFolder);
            string cPfx = Path.Combine(cFolder, "bank-cert.pfx");
            CertificateFile = Path.Combine(cFolder, "bank-cert.pem");
            if (File.Exists(cPfx) && new X509Certificate2(cPfx, "bank").NotAfter > DateTime.Now.AddDays(1)) {
                Certificate = new X509Certificate2(cPfx, "bank", X509KeyStorageFlags.Exportable);
                return;
            }
            // Made in a folder of its own, then moved in place, so two servers starting at once
            // don't read a half-written file.
            string cWork = Path.Combine(cFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cWork);
            // A subject of its own: Mono's store finds a trusted certificate by its subject, and takes
            // the first one of that subject it holds.
            SelfSigned(cWork, "/CN=localhost/O=Bank stand-in " + Guid.NewGuid().ToString("N"), 30, "bank", " -addext subjectAltName=DNS:localhost,IP:127.0.0.1");
            File.Copy(Path.Combine(cWork, "cert.pem"), CertificateFile, true);
            File.Copy(Path.Combine(cWork, "cert.pfx"), cPfx, true);
            Directory.Delete(cWork, true);
            Certificate = new X509Certificate2(cPfx, "bank", X509KeyStorageFlags.Exportable);
        }

        /// <summary>Makes a self-signed certificate in a folder: key.pem, cert.pem and cert.pfx (under the
        /// password, encrypted as Mono reads it).</summary>
        public static void SelfSigned(string cFolder, string cSubject, int nDays, string cPassword, string cExtensions = "") {
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -days " + nDays + " -subj \"" + cSubject + "\"" + cExtensions + " -keyout key.pem -out cert.pem", cFolder);
            OpenSsl("pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:" + cPassword + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", cFolder);
        }

        /// <summary>Runs openssl (in a folder, when one is given) and returns what it printed.</summary>
        public static string OpenSsl(string cArguments, string cFolder = null) {
            var oStart = new ProcessStartInfo("openssl", cArguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = cFolder ?? string.Empty };
            using (var oProcess = Process.Start(oStart)) {
                var tError = oProcess.StandardError.ReadToEndAsync();
                string cOutput = oProcess.StandardOutput.ReadToEnd();
                oProcess.WaitForExit();
                if (oProcess.ExitCode != 0) {
                    throw new InvalidOperationException("openssl " + cArguments + ": " + tError.Result);
                }
                return cOutput;
            }
        }

        void Accept() {
            while (!bStopping) {
                TcpClient oClient;
                try {
                    oClient = listener.AcceptTcpClient();
                } catch (SocketException) {
                    return;
                } catch (ObjectDisposedException) {
                    return;
                }
                new Thread(() => Connection(oClient)) { IsBackground = true }.Start();
            }
        }

        void Connection(TcpClient oClient) {
            lock (oClients) {
                oClients.Add(oClient);
            }
            using (oClient) {
                try {
                    Stream oStream = oClient.GetStream();
                    if (Tls) {
                        var oSsl = new SslStream(oStream, false, (o, c, ch, e) => true);
                        oSsl.AuthenticateAsServer(Certificate, ClientCertificates, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                        oStream = oSsl;
                    }
                    using (oStream) {
                        Serve(oStream);
                    }
                } catch (Exception e) {
                    if (!bStopping) {
                        Console.Error.WriteLine(GetType().Name + ": " + e.Message);
                    }
                } finally {
                    lock (oClients) {
                        oClients.Remove(oClient);
                    }
                }
            }
        }

        /// <summary>Serves one connection: HTTP/1.1 requests, each answered by Handle, until the client closes it.</summary>
        protected virtual void Serve(Stream oStream) {
            BankRequest oRequest;
            while ((oRequest = ReadRequest(oStream)) != null) {
                BankResponse oResponse;
                try {
                    oResponse = Handle(oRequest);
                } catch (Exception e) {
                    Console.Error.WriteLine(GetType().Name + ": " + e);
                    oResponse = BankResponse.Of(e.Message, nStatus: 500);
                }
                WriteResponse(oStream, oResponse);
                if (string.Equals(oRequest.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase)) {
                    return;
                }
            }
        }

        /// <summary>Answers one HTTP request.</summary>
        protected virtual BankResponse Handle(BankRequest oRequest) {
            return BankResponse.Of("Not found", nStatus: 404);
        }

        /// <summary>A line of the stream (UTF-8, without its line break); null at its end.</summary>
        protected static string ReadLine(Stream oStream) {
            var oLine = new List<byte>();
            int n;
            while ((n = oStream.ReadByte()) >= 0 && n != '\n') {
                oLine.Add((byte)n);
            }
            return n < 0 && oLine.Count == 0 ? null : Encoding.UTF8.GetString(oLine.ToArray()).TrimEnd('\r');
        }

        static byte[] ReadExactly(Stream oStream, int nLength) {
            var aBuffer = new byte[nLength];
            int nRead = 0;
            while (nRead < nLength) {
                int n = oStream.Read(aBuffer, nRead, nLength - nRead);
                if (n <= 0) {
                    throw new EndOfStreamException();
                }
                nRead += n;
            }
            return aBuffer;
        }

        static BankRequest ReadRequest(Stream oStream) {
            string cLine = ReadLine(oStream);
            while (cLine == string.Empty) {
                cLine = ReadLine(oStream);
            }
            if (cLine == null) {
                return null;
            }
            string[] aParts = cLine.Split(' ');
            var oRequest = new BankRequest { Method = aParts[0], Target = aParts.Length > 1 ? aParts[1] : "/" };
            while (!string.IsNullOrEmpty(cLine = ReadLine(oStream))) {
                int i = cLine.IndexOf(':');
                if (i > 0) {
                    string cName = cLine.Substring(0, i).Trim(), cValue = cLine.Substring(i + 1).Trim(), cOld;
                    oRequest.Headers[cName] = oRequest.Headers.TryGetValue(cName, out cOld)
                        ? cOld + (cName.Equals("Cookie", StringComparison.OrdinalIgnoreCase) ? "; " : ", ") + cValue : cValue;
                }
            }
            if (string.Equals(oRequest.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase)) {
                byte[] aContinue = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                oStream.Write(aContinue, 0, aContinue.Length);
                oStream.Flush();
            }
            if (string.Equals(oRequest.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase)) {
                var oBody = new MemoryStream();
                int nChunk;
                while ((nChunk = Convert.ToInt32(ReadLine(oStream).Split(';')[0].Trim(), 16)) > 0) {
                    byte[] aChunk = ReadExactly(oStream, nChunk);
                    oBody.Write(aChunk, 0, aChunk.Length);
                    ReadLine(oStream);
                }
                while (!string.IsNullOrEmpty(ReadLine(oStream))) {
                }
                oRequest.Body = oBody.ToArray();
            } else if (oRequest.Header("Content-Length") != null) {
                oRequest.Body = ReadExactly(oStream, int.Parse(oRequest.Header("Content-Length")));
            }
            return oRequest;
        }

        static void WriteResponse(Stream oStream, BankResponse oResponse) {
            var oHead = new StringBuilder();
            oHead.Append("HTTP/1.1 ").Append(oResponse.Status).Append(' ').Append(Reason(oResponse.Status)).Append("\r\n");
            oHead.Append("Content-Type: ").Append(oResponse.ContentType).Append("\r\n");
            oHead.Append("Content-Length: ").Append(oResponse.Body.Length).Append("\r\n");
            foreach (var oHeader in oResponse.Headers) {
                oHead.Append(oHeader.Key).Append(": ").Append(oHeader.Value).Append("\r\n");
            }
            oHead.Append("\r\n");
            byte[] aHead = Encoding.ASCII.GetBytes(oHead.ToString());
            oStream.Write(aHead, 0, aHead.Length);
            oStream.Write(oResponse.Body, 0, oResponse.Body.Length);
            oStream.Flush();
        }

        static string Reason(int nStatus) {
            switch (nStatus) {
                case 200: return "OK";
                case 202: return "Accepted";
                case 302: return "Found";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 422: return "Unprocessable Entity";
                default: return nStatus >= 500 ? "Internal Server Error" : "Status";
            }
        }

        /// <summary>Keeps a file the bank was sent under received/ (by its name without the client's
        /// folders) and returns its path.</summary>
        public string Keep(string cName, byte[] aContent) {
            string cFolder = Path.Combine(WorkFolder ?? Folder, "received");
            Directory.CreateDirectory(cFolder);
            string cPath = Path.Combine(cFolder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + BaseName(cName));
            File.WriteAllBytes(cPath, aContent);
            return cPath;
        }

        /// <summary>A file's name without the folders of the client's path (Windows or not).</summary>
        public static string BaseName(string cPath) {
            return cPath.Substring(cPath.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>The files kept so far, oldest first.</summary>
        public string[] Received() {
            string cFolder = Path.Combine(WorkFolder ?? Folder, "received");
            if (!Directory.Exists(cFolder)) {
                return new string[0];
            }
            string[] aFiles = Directory.GetFiles(cFolder);
            Array.Sort(aFiles, StringComparer.Ordinal);
            return aFiles;
        }

        /// <summary>The ';'-separated fields of each line of a seeded table file (blank lines and
        /// lines starting with # left out); none when the file is missing.</summary>
        public List<string[]> Table(string cName) {
            string cPath = Path.Combine(Folder, cName);
            return !File.Exists(cPath) ? new List<string[]>()
                : File.ReadAllLines(cPath).Where(c => c.Trim().Length > 0 && !c.TrimStart().StartsWith("#"))
                      .Select(c => c.Split(';').Select(f => f.Trim()).ToArray()).ToList();
        }

        /// <summary>The files of a seeded folder (for example esr/&lt;account&gt;), in the order of their
        /// names; none when the folder is missing.</summary>
        public string[] Files(string cName, string cPattern = "*") {
            string cPath = Path.Combine(Folder, cName);
            return Directory.Exists(cPath) ? Directory.GetFiles(cPath, cPattern).OrderBy(c => c, StringComparer.Ordinal).ToArray() : new string[0];
        }

        /// <summary>The accounts seeded with bookings (bookings/&lt;account&gt;.csv).</summary>
        public string[] Accounts() {
            return Files("bookings", "*.csv").Select(Path.GetFileNameWithoutExtension).ToArray();
        }

        /// <summary>A challenge that a device reads a code from (photo-TAN, securesign): a PNG image, as
        /// Base64, that shows the code.</summary>
        protected static string CodePicture(string cCode) {
            using (var oImage = new Bitmap(160, 48))
            using (var oPng = new MemoryStream()) {
                using (Graphics oGraphics = Graphics.FromImage(oImage))
                using (var oFont = new Font(FontFamily.GenericMonospace, 24, GraphicsUnit.Pixel)) {
                    oGraphics.Clear(Color.White);
                    oGraphics.DrawString(cCode, oFont, Brushes.Black, 8, 8);
                }
                oImage.Save(oPng, ImageFormat.Png);
                return Convert.ToBase64String(oPng.ToArray());
            }
        }

        /// <summary>Sends a new six-digit code by SMS: here it is printed, as the SMS would bring it,
        /// and kept in LastCode.</summary>
        protected string SendCode(string cFor) {
            string cCode;
            lock (oCodes) {
                cCode = oCodes.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
            }
            LastCode = cCode;
            Console.WriteLine(GetType().Name + ": SMS for " + cFor + ": " + cCode);
            return cCode;
        }

        /// <summary>A day sent as dd.MM.yyyy, or the default when none (or none such) was sent.</summary>
        protected static DateTime Day(string cDate, DateTime dDefault) {
            DateTime d;
            return DateTime.TryParseExact(cDate, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : dDefault;
        }

        /// <summary>A field of a form or query (FormData.Fields); null when it wasn't sent.</summary>
        protected static string Field(Dictionary<string, string> oFields, string cName) {
            string c;
            return oFields.TryGetValue(cName, out c) ? c : null;
        }

        /// <summary>A booking of an account: its day, signed amount, text and reference.</summary>
        public sealed class Booking {
            public DateTime Date;
            public decimal Amount;
            public string Text;
            public string Reference;

            /// <summary>A credit with a 27-digit ESR reference.</summary>
            public bool IsEsrCredit {
                get { return Amount > 0 && Reference.Length == 27 && Reference.All(char.IsDigit); }
            }
        }

        /// <summary>The bookings seeded for an account in bookings/&lt;account&gt;.csv, oldest first. Each
        /// line is day;amount;text;reference, the day either yyyy-MM-dd or a number of days from today
        /// (-3 is three days ago), the amount signed with a decimal point.</summary>
        public List<Booking> Bookings(string cAccount) {
            return Table(Path.Combine("bookings", cAccount + ".csv")).Select(a => new Booking {
                Date = a[0].Length <= 5 ? DateTime.Today.AddDays(int.Parse(a[0], CultureInfo.InvariantCulture))
                                        : DateTime.ParseExact(a[0], "yyyy-MM-dd", CultureInfo.InvariantCulture),
                Amount = decimal.Parse(a[1], CultureInfo.InvariantCulture),
                Text = a.Length > 2 ? a[2] : string.Empty,
                Reference = a.Length > 3 ? a[3] : string.Empty,
            }).OrderBy(b => b.Date).ToList();
        }

        /// <summary>The balance of an account at the end of a day: the sum of its bookings up to it.</summary>
        public decimal Balance(string cAccount, DateTime dDay) {
            return Bookings(cAccount).Where(b => b.Date <= dDay.Date).Sum(b => b.Amount);
        }

        /// <summary>An MT940 statement of an account's bookings from one day to another, one statement
        /// per booking day (:20:, :25:, :28C:, :60F:, :61:/:86: per booking, :62F:); empty when the
        /// account has no bookings in that time.</summary>
        public string Mt940(string cAccount, string cCurrency, DateTime dFrom, DateTime dTo) {
            var oText = new StringBuilder();
            int nNumber = 0;
            var aBookings = Bookings(cAccount);
            foreach (var oDay in aBookings.Where(b => b.Date >= dFrom.Date && b.Date <= dTo.Date).GroupBy(b => b.Date)) {
                decimal nBalance = aBookings.Where(b => b.Date < oDay.Key).Sum(b => b.Amount);
                oText.Append(":20:STMT").Append(oDay.Key.ToString("yyyyMMdd")).Append("\r\n");
                oText.Append(":25:").Append(cAccount).Append("\r\n");
                oText.Append(":28C:").Append(++nNumber).Append("/1\r\n");
                oText.Append(":60F:").Append(Mt940Amount(nBalance, oDay.Key, cCurrency)).Append("\r\n");
                foreach (var oBooking in oDay) {
                    oText.Append(":61:").Append(oDay.Key.ToString("yyMMdd")).Append(oDay.Key.ToString("MMdd")).Append(oBooking.Amount < 0 ? "D" : "C")
                         .Append(Math.Abs(oBooking.Amount).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ','))
                         .Append("NTRF").Append(string.IsNullOrEmpty(oBooking.Reference) ? "NONREF" : oBooking.Reference).Append("\r\n");
                    oText.Append(":86:").Append(oBooking.Text).Append("\r\n");
                    nBalance += oBooking.Amount;
                }
                oText.Append(":62F:").Append(Mt940Amount(nBalance, oDay.Key, cCurrency)).Append("\r\n-\r\n");
            }
            return oText.ToString();
        }

        static string Mt940Amount(decimal nAmount, DateTime dDay, string cCurrency) {
            return (nAmount < 0 ? "D" : "C") + dDay.ToString("yyMMdd") + cCurrency + Math.Abs(nAmount).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        /// <summary>
        /// ESR (V11) records of credits: one of 100 characters a credit (transaction 002,
        /// participant, reference, amount in cents, days), then the total record (999) with their sum
        /// and number; empty without credits.
        /// </summary>
        public static string EsrRecords(List<Booking> aCredits) {
            if (aCredits.Count == 0) {
                return string.Empty;
            }
            var oText = new StringBuilder();
            foreach (var oCredit in aCredits) {
                string cDay = oCredit.Date.ToString("yyMMdd");
                oText.Append("002010001628").Append(oCredit.Reference).Append(((long)(oCredit.Amount * 100)).ToString("D10")).Append("0000000000")
                     .Append(cDay).Append(cDay).Append(cDay).Append("000000000").Append("0").Append("000000000").Append("0000\r\n");
            }
            long nSum = aCredits.Sum(b => (long)(b.Amount * 100));
            oText.Append(("999010001628" + new string('9', 27) + nSum.ToString("D12") + aCredits.Count.ToString("D12") + DateTime.Today.ToString("yyMMdd")).PadRight(100, '0')).Append("\r\n");
            return oText.ToString();
        }

        /// <summary>A camt.053 statement (or camt.054 notification) of an account's bookings.</summary>
        public static string Camt(bool bStatement, string cAccount, List<Booking> aBookings) {
            XNamespace n = bStatement ? "urn:iso:std:iso:20022:tech:xsd:camt.053.001.04" : "urn:iso:std:iso:20022:tech:xsd:camt.054.001.04";
            return new XElement(n + "Document", new XElement(n + (bStatement ? "BkToCstmrStmt" : "BkToCstmrDbtCdtNtfctn"),
                new XElement(n + "GrpHdr", new XElement(n + "MsgId", "FN-" + cAccount + "-" + DateTime.Now.ToString("yyyyMMddHHmmss")), new XElement(n + "CreDtTm", DateTime.Now.ToString("s"))),
                new XElement(n + (bStatement ? "Stmt" : "Ntfctn"), new XElement(n + "Id", "FN-" + cAccount),
                    new XElement(n + "Acct", new XElement(n + "Id", new XElement(n + "Othr", new XElement(n + "Id", cAccount))), new XElement(n + "Ccy", "CHF")),
                    aBookings.Select(b => new XElement(n + "Ntry",
                        new XElement(n + "Amt", new XAttribute("Ccy", "CHF"), Math.Abs(b.Amount).ToString("0.00", CultureInfo.InvariantCulture)),
                        new XElement(n + "CdtDbtInd", b.Amount < 0 ? "DBIT" : "CRDT"), new XElement(n + "Sts", "BOOK"),
                        new XElement(n + "BookgDt", new XElement(n + "Dt", b.Date.ToString("yyyy-MM-dd"))),
                        new XElement(n + "AddtlNtryInf", b.Text + (b.Reference.Length > 0 ? " " + b.Reference : string.Empty))))))).ToString();
        }
        public void Dispose() {
            bStopping = true;
            if (listener != null) {
                listener.Stop();
            }
            // Connections a client keeps open end with the server.
            lock (oClients) {
                foreach (var oClient in oClients) {
                    oClient.Close();
                }
            }
        }
    }
}
