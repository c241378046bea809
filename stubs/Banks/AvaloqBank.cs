// Stand-in for an Avaloq e-banking server as 018's AvaloqProtocol (used by 020's Avaloq job) talks to
// it at https://<Fqdn of isclnt.config.txt>: the authenticator SOAP service and the e-banking REST API.
// Downloads go to the default https port (DownloadCommand leaves the port out), so the stand-in serves
// on 443 when the contract's host names no port.
// - /authen/AuthenticatorService (document/literal SOAP, the login's state in the session cookie
//   JSESSIONID, with an XSRF-TOKEN cookie): authenticate checks the user and password of users.txt
//   (USER_NOT_FOUND, PASSWORD_WRONG) and, for a user with the second factor sms, sends an mTAN (the
//   SMS is written to the console and to sms.txt) and answers TOKEN_REQUIRED; the TOKEN credential
//   then ends the login with SUCCESSFUL or TOKEN_WRONG. getSession gives the session's id, logout ends it.
// - POST /ebanking/api/payment/upload (multipart: adviceOption, data): keeps the DTA file under
//   received/ and answers its number of payments as JSON (422 with a notification when it holds none).
// - GET /ebanking/api/download/MT940|ESR|EDOC?dateFrom&dateTo&accountNumber: the MT940 statement of the
//   user's accounts computed from their bookings (default the last 30 days), the ESR records or the
//   e-documents seeded for them in that time, as an attachment; 422 when there is nothing.
// A REST call without a logged-in session gets 401 with a notification.
// Seed folder: users.txt (user;password;second factor sms|none;IBAN,IBAN...;currency),
// bookings/<IBAN>.csv, esr/<IBAN>/*.v11, edoc/<IBAN>/*.pdf.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class AvaloqBank : BankServer {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Ns = "http://authenticator.services.webservice.medusa.ergon.ch/";

        sealed class Session {
            public string Id;
            public string[] User;
            public string Tan;
            public bool LoggedIn;
        }

        readonly object oLock = new object();
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        readonly Random oRandom = new Random();

        public AvaloqBank(string cFolder) : base(cFolder) {
        }

        /// <summary>The last mTAN sent to a user by SMS.</summary>
        public string LastTan(string cUser) {
            lock (oLock) {
                return oSessions.Values.Where(s => s.User != null && s.User[0] == cUser && s.Tan != null).Select(s => s.Tan).LastOrDefault();
            }
        }

        Session FindSession(BankRequest oRequest) {
            string cCookies = oRequest.Header("Cookie") ?? string.Empty;
            lock (oLock) {
                return cCookies.Split(';', ',').Select(c => c.Trim()).Select(c => c.StartsWith("JSESSIONID=") ? c.Substring(11) : c)
                    .Where(oSessions.ContainsKey).Select(c => oSessions[c]).FirstOrDefault();
            }
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            if (oRequest.Path == "/authen/AuthenticatorService") {
                return Authenticator(oRequest);
            }
            var oSession = FindSession(oRequest);
            if (oSession == null || !oSession.LoggedIn) {
                return Notification(401, "ERROR", "Not logged in.");
            }
            if (oRequest.Method == "POST" && oRequest.Path == "/ebanking/api/payment/upload") {
                return Upload(oRequest);
            }
            if (oRequest.Method == "GET" && oRequest.Path.StartsWith("/ebanking/api/download/")) {
                return Download(oSession, oRequest.Path.Substring("/ebanking/api/download/".Length), oRequest.Query);
            }
            return Notification(404, "ERROR", "Unknown service " + oRequest.Path);
        }

        static BankResponse Notification(int nStatus, string cSeverity, string cMessage) {
            return BankResponse.Of("{\"notifications\":[{\"severity\":\"" + cSeverity + "\",\"message\":\"" + cMessage.Replace("\"", "'") + "\"}]}", "application/json", nStatus);
        }

        BankResponse Authenticator(BankRequest oRequest) {
            var oSession = FindSession(oRequest);
            var oAnswer = new List<KeyValuePair<string, string>>();
            if (oSession == null) {
                oSession = new Session { Id = Guid.NewGuid().ToString("N") };
                lock (oLock) {
                    oSessions[oSession.Id] = oSession;
                }
                oAnswer.Add(new KeyValuePair<string, string>("Set-Cookie", "JSESSIONID=" + oSession.Id + "; Path=/"));
                oAnswer.Add(new KeyValuePair<string, string>("Set-Cookie", "XSRF-TOKEN=" + Guid.NewGuid().ToString("N") + "; Path=/"));
            }
            var oCall = XDocument.Parse(oRequest.Text).Root.Element(Soap + "Body").Elements().First();
            XElement oReturn;
            switch (oCall.Name.LocalName) {
                case "authenticate":
                    oReturn = new XElement("return", Authenticate(oSession, oCall.Element("credential")));
                    break;
                case "getSession":
                    oReturn = new XElement("return", oSession.LoggedIn ? oSession.Id : string.Empty);
                    break;
                default:
                    lock (oLock) {
                        oSessions.Remove(oSession.Id);
                    }
                    oReturn = null;
                    break;
            }
            var oEnvelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName),
                new XElement(Soap + "Body", new XElement(Ns + (oCall.Name.LocalName + "Response"), new XAttribute(XNamespace.Xmlns + "ns2", Ns.NamespaceName), oReturn)));
            var oResponse = BankResponse.Of(oEnvelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
            oResponse.Headers.AddRange(oAnswer);
            return oResponse;
        }

        object[] Authenticate(Session oSession, XElement oCredential) {
            string cType = (string)oCredential.Element("type"), cUser = (string)oCredential.Element("user");
            if (cType == "USER_PASSWORD") {
                var aUser = Table("users.txt").FirstOrDefault(a => a[0] == cUser);
                if (aUser == null) {
                    return Result("USER_NOT_FOUND");
                }
                if (aUser[1] != (string)oCredential.Element("password")) {
                    return Result("PASSWORD_WRONG");
                }
                oSession.User = aUser;
                if (aUser[2] != "sms") {
                    oSession.LoggedIn = true;
                    return Result("SUCCESSFUL");
                }
                oSession.Tan = oRandom.Next(1000000).ToString("000000");
                Console.WriteLine("Avaloq SMS to " + cUser + ": mTAN " + oSession.Tan);
                File.AppendAllText(Path.Combine(WorkFolder ?? Folder, "sms.txt"), cUser + ";" + oSession.Tan + Environment.NewLine);
                return Result("TOKEN_REQUIRED");
            }
            if (cType == "TOKEN" && oSession.User != null && oSession.Tan != null) {
                if ((string)oCredential.Element("token") != oSession.Tan) {
                    return Result("TOKEN_WRONG");
                }
                oSession.LoggedIn = true;
                return Result("SUCCESSFUL");
            }
            return Result("UNSPECIFIED");
        }

        static object[] Result(string cResult) {
            return new object[] { new XElement("result", cResult) };
        }

        BankResponse Upload(BankRequest oRequest) {
            List<FormPart> oParts = FormData.Parts(oRequest.Body);
            if (oParts.Count == 0) {
                return Notification(400, "ERROR", "No multipart body.");
            }
            FormPart oAdvice = FormData.Part(oParts, "adviceOption"), oFile = oParts.Find(p => p.FileName != null);
            if (oFile == null) {
                return Notification(400, "ERROR", "No payment file.");
            }
            Keep(oFile.FileName, oFile.Content);
            int nPayments, nWrong;
            DtaFile.Check(oFile.Text, out nPayments, out nWrong);
            if (nPayments == 0) {
                return Notification(422, "ERROR", "The file " + oFile.FileName + " holds no DTA payment.");
            }
            return BankResponse.Of("{\"notifications\":[{\"severity\":\"INFO\",\"message\":\"" + nPayments + " payments received (" + (oAdvice == null ? null : oAdvice.Text)
                + ")\"}],\"payments\":" + nPayments + "}", "application/json");
        }

        static DateTime? Day(string cValue) {
            DateTime d;
            return DateTime.TryParseExact(cValue ?? string.Empty, new[] { "yyyy-MM-dd", "dd.MM.yyyy", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        BankResponse Download(Session oSession, string cType, string cQuery) {
            var oQuery = FormData.Fields(cQuery);
            DateTime dFrom = Day(Field(oQuery, "dateFrom")) ?? DateTime.Today.AddDays(-30);
            DateTime dTo = Day(Field(oQuery, "dateTo")) ?? DateTime.Today;
            var aAccounts = oSession.User[3].Split(',').Where(c => c.Length > 0).ToList();
            string cValue = Field(oQuery, "accountNumber");
            if (!string.IsNullOrEmpty(cValue)) {
                if (!aAccounts.Contains(cValue)) {
                    return Notification(404, "ERROR", "Unknown account " + cValue + ".");
                }
                aAccounts = new List<string> { cValue };
            }
            string cStamp = dFrom.ToString("yyyyMMdd") + "-" + dTo.ToString("yyyyMMdd");
            switch (cType) {
                case "MT940":
                    string cMt940 = string.Concat(aAccounts.Select(c => Mt940(c, oSession.User.Length > 4 ? oSession.User[4] : "CHF", dFrom, dTo)));
                    return cMt940.Length == 0 ? BankResponse.Of(string.Empty, nStatus: 422) : Attachment("MT940-" + cStamp + ".txt", Encoding.ASCII.GetBytes(cMt940));
                case "ESR":
                    // Type 3 ESR credit records whose credit date (yyMMdd at 72-77) falls in the time asked.
                    var aRecords = aAccounts.SelectMany(c => Files(Path.Combine("esr", c))).SelectMany(File.ReadAllLines).Where(c => c.Length >= 77 && !c.StartsWith("99"))
                        .Where(c => { var d = DateTime.ParseExact(c.Substring(71, 6), "yyMMdd", CultureInfo.InvariantCulture); return d >= dFrom && d <= dTo; }).ToList();
                    return aRecords.Count == 0 ? BankResponse.Of(string.Empty, nStatus: 422)
                        : Attachment("ESR-" + cStamp + ".v11", Encoding.ASCII.GetBytes(string.Join("\r\n", aRecords) + "\r\n"));
                case "EDOC":
                    var aDocuments = aAccounts.SelectMany(c => Files(Path.Combine("edoc", c))).Where(c => File.GetLastWriteTime(c).Date >= dFrom && File.GetLastWriteTime(c).Date <= dTo).ToList();
                    if (aDocuments.Count == 0) {
                        return BankResponse.Of(string.Empty, nStatus: 422);
                    }
                    var oZip = new MemoryStream();
                    using (var oArchive = new ZipArchive(oZip, ZipArchiveMode.Create, true)) {
                        foreach (string cFile in aDocuments) {
                            using (var oEntry = oArchive.CreateEntry(Path.GetFileName(cFile)).Open()) {
                                byte[] aFile = File.ReadAllBytes(cFile);
                                oEntry.Write(aFile, 0, aFile.Length);
                            }
                        }
                    }
                    return Attachment("EDOC-" + cStamp + ".zip", oZip.ToArray());
                default:
                    return Notification(400, "ERROR", "Unknown file type " + cType + ".");
            }
        }

        static BankResponse Attachment(string cName, byte[] aContent) {
            return new BankResponse { ContentType = "application/octet-stream", Body = aContent }.With("Content-Disposition", "attachment; filename=\"" + cName + "\"");
        }
    }
}
