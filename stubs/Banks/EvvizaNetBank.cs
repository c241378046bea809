// Stand-in for the EvvizaNet mobile banking interface (IHB_Mobile, JSON over HTTPS) as 020's EvvizaNet
// job talks to it. Every request must carry the client's basic-auth user and password (401 with a
// Basic challenge otherwise).
// - Login: POST /IHB_Mobile/security/sessions ({"contract"}: 201 with the token type and the next
//   link), then for SMS PUT .../password ({"password"}: sends the SMS code) and PUT .../challenge
//   ({"challenge-response"}), for MAUTH GET .../confirmation until the mobile app has confirmed the
//   login (550 with id 10024 before, 204 after). DELETE /IHB_Mobile/user/security/sessions logs out.
// - Upload: POST /IHB_Mobile<upload path> ({"fileType","fileName",...,"fileContentBase64"}: the DTA or
//   pain.001 file, kept under received/ unless refused), answered with a transaction to sign: PUT its
//   signature link with the SMS code (SMS), or GET it until the app has confirmed (MAUTH: id 10026
//   before); then PUT its execution link (200 with the payment count for DTA, 204 for pain.001), or
//   DELETE the transaction to cancel it.
// - Download: GET /IHB_Mobile/documents/files?type=MT_940|CAMT_053|CAMT_054 answers a ZIP of the
//   documents not yet acknowledged (statements computed from the bookings of the contract's
//   accounts), Base64 in pages of 600 bytes, each with the link to acknowledge it (POST); the
//   acknowledgement of a page links the next one, that of the last page (204) marks the documents read.
//   No documents: 204.
// - The mobile app: POST /app/confirm with the challenge its QR code shows confirms that login or
//   transaction; the stand-in prints the command, as the app would be used.
// Seed folder: access.txt (the client's basic-auth user;password), contracts.txt (contract;password;
// token type SMS or MAUTH;accounts separated by commas) and bookings/<account>.csv (see
// BankServer.Bookings). The SMS code is made for each login and signature and printed, as the SMS
// would bring it. The session is kept in a cookie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace Banks.StandIn {
    public sealed class EvvizaNetBank : BankServer {
        sealed class Contract {
            public string Number, Password, TokenType;
            public string[] Accounts;
        }

        sealed class Session {
            public string Id, Code, Challenge;
            public Contract Contract;
            public bool PasswordChecked, LoggedIn, Confirmed;
        }

        sealed class Transaction {
            public string Id, Code, Challenge, FileType, FileName;
            public byte[] Content;
            public int Orders;
            public decimal Total;
            public bool Signed, Confirmed;
        }

        sealed class Download {
            public byte[] Zip;
            public List<string> Documents;
        }

        const int PageSize = 600;
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        readonly Dictionary<string, Contract> oContracts = new Dictionary<string, Contract>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Transaction> oTransactions = new Dictionary<string, Transaction>();
        readonly Dictionary<string, Download> oDownloads = new Dictionary<string, Download>();
        readonly HashSet<string> oRead = new HashSet<string>();
        readonly string cAuthorization;

        public EvvizaNetBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("contracts.txt")) {
                oContracts[a[0]] = new Contract {
                    Number = a[0], Password = a[1], TokenType = a[2],
                    Accounts = a[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray()
                };
            }
            string[] aAccess = Table("access.txt").FirstOrDefault() ?? new[] { string.Empty, string.Empty };
            cAuthorization = "Basic " + Convert.ToBase64String(Latin1.GetBytes(aAccess[0] + ":" + aAccess[1]));
        }

        /// <summary>The challenge last shown to the mobile app (as its QR code).</summary>
        public string LastChallenge { get; private set; }

        // The job reads some answers as ISO-8859-1 (its requests' encoding) and others (uploads,
        // downloads) with the reader's default UTF-8, so the JSON escapes every non-ASCII character.
        static BankResponse Answer(int nStatus, object oBody = null) {
            string cJson = oBody == null ? "" : Regex.Replace(Json.Serialize(oBody), "[^\\x00-\\x7F]", m => "\\u" + ((int)m.Value[0]).ToString("x4"));
            return BankResponse.Of(cJson, "application/json; charset=UTF-8", nStatus);
        }

        /// <summary>The amount of a DTA file's total record (890): its 16 characters after the 51 of the header, a decimal comma.</summary>
        static decimal DtaTotal(string cText) {
            string cTotal = DtaFile.Segments(cText).Where(c => c.StartsWith("01") && c.Length > 51 && c.Substring(48, 3) == "890")
                .Select(c => c.Substring(51, Math.Min(16, c.Length - 51)).Trim().Replace(',', '.')).FirstOrDefault();
            decimal nTotal;
            return cTotal != null && decimal.TryParse(cTotal, NumberStyles.Number, CultureInfo.InvariantCulture, out nTotal) ? nTotal : 0m;
        }

        static BankResponse Error(int nStatus, string cId, string cMessage) {
            return Answer(nStatus, new Dictionary<string, object> { { "id", cId }, { "message", cMessage }, { "date", DateTime.Now.ToString("s") } });
        }

        static object Links(params string[] aRelHref) {
            return Enumerable.Range(0, aRelHref.Length / 2).Select(i => new Dictionary<string, string> { { "@rel", aRelHref[2 * i] }, { "@href", aRelHref[2 * i + 1] } }).ToArray();
        }

        static string Field(Dictionary<string, object> oBody, string cName) {
            object o;
            return oBody != null && oBody.TryGetValue(cName, out o) && o != null ? o.ToString() : null;
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            if (oRequest.Header("Authorization") != cAuthorization) {
                return Error(401, "10000", "Authentifizierung erforderlich.").With("WWW-Authenticate", "Basic realm=\"IHB_Mobile\"");
            }
            lock (oSessions) {
                Session oSession;
                oSessions.TryGetValue(FormData.Cookie(oRequest, "IHBSESSION") ?? string.Empty, out oSession);
                Dictionary<string, object> oBody = null;
                string cText = Latin1.GetString(oRequest.Body);
                if (cText.TrimStart().StartsWith("{", StringComparison.Ordinal)) {
                    try {
                        oBody = Json.Deserialize<Dictionary<string, object>>(cText);
                    } catch (ArgumentException e) {
                        return Error(400, "10002", "Ungültige Anfrage: " + e.Message);
                    }
                }
                string[] aPath = oRequest.Path.Trim('/').Split('/');
                string cPath = oRequest.Method + " " + oRequest.Path;
                if (cPath == "POST /app/confirm") {
                    return AppConfirm(cText.Trim());
                }
                if (cPath == "POST /IHB_Mobile/security/sessions") {
                    return CreateSession(Field(oBody, "contract"));
                }
                if (aPath.Length == 5 && aPath[1] == "security" && aPath[2] == "sessions") {
                    Session oLogin;
                    if (!oSessions.TryGetValue(aPath[3], out oLogin)) {
                        return Error(404, "10003", "Die Anmeldung ist abgelaufen.");
                    }
                    return LoginStep(oLogin, oRequest.Method + " " + aPath[4], oBody);
                }
                if (oSession == null || !oSession.LoggedIn) {
                    return Error(403, "10030", "Nicht angemeldet.");
                }
                if (cPath == "DELETE /IHB_Mobile/user/security/sessions") {
                    oSessions.Remove(oSession.Id);
                    return Answer(204);
                }
                if (aPath.Length >= 3 && aPath[1] == "transactions") {
                    Transaction oTransaction;
                    if (!oTransactions.TryGetValue(aPath[2], out oTransaction)) {
                        return Error(404, "50404", "Die Transaktion ist unbekannt.");
                    }
                    return TransactionStep(oSession, oTransaction, oRequest.Method + " " + (aPath.Length > 3 ? aPath[3] : string.Empty), oBody);
                }
                if (aPath.Length >= 3 && aPath[1] == "downloads") {
                    return DownloadPage(aPath, oRequest.Method);
                }
                if (oRequest.Method == "POST" && oBody != null && oBody.ContainsKey("fileContentBase64")) {
                    return Upload(oSession, oBody);
                }
                if (cPath == "GET /IHB_Mobile/documents/files" && oRequest.Query.StartsWith("type=", StringComparison.Ordinal)) {
                    return StartDownload(oSession, oRequest.Query.Substring(5));
                }
                return Error(404, "10004", "Unbekannte Anfrage " + cPath + ".");
            }
        }

        string Link(string cPath) {
            return Url + cPath;
        }

        BankResponse CreateSession(string cContract) {
            Contract oContract;
            if (!oContracts.TryGetValue(cContract ?? string.Empty, out oContract)) {
                return Error(404, "10001", "Der Vertrag " + cContract + " ist unbekannt.");
            }
            var oSession = new Session { Id = Guid.NewGuid().ToString("N"), Contract = oContract };
            oSessions[oSession.Id] = oSession;
            var oAnswer = new Dictionary<string, object> { { "tokenType", oContract.TokenType }, { "loginId", oSession.Id }, { "loginTimeoutInSec", "120" } };
            if (oContract.TokenType == "MAUTH") {
                oSession.Challenge = NewChallenge("login of contract " + oContract.Number);
                oAnswer["challenge"] = oSession.Challenge;
                oAnswer["link"] = Links("confirmation", Link("/IHB_Mobile/security/sessions/" + oSession.Id + "/confirmation"));
            } else {
                oAnswer["link"] = Links("password", Link("/IHB_Mobile/security/sessions/" + oSession.Id + "/password"));
            }
            return Answer(201, oAnswer).With("Set-Cookie", "IHBSESSION=" + oSession.Id + "; Path=/");
        }

        string NewChallenge(string cWhat) {
            LastChallenge = Guid.NewGuid().ToString("N");
            Console.WriteLine("EvvizaNet: the mobile app confirms the " + cWhat + " with: curl -k -X POST --basic -u <user>:<password> " + Link("/app/confirm") + " -d " + LastChallenge);
            return LastChallenge;
        }

        BankResponse LoginStep(Session oSession, string cStep, Dictionary<string, object> oBody) {
            switch (cStep) {
                case "PUT password":
                    if (Field(oBody, "password") != oSession.Contract.Password) {
                        oSessions.Remove(oSession.Id);
                        return Answer(403, new Dictionary<string, object> { { "id", "10010" }, { "message", "Das Passwort ist falsch." },
                            { "response", new Dictionary<string, object> { { "authentication", new Dictionary<string, object> { { "remainingAttempts", "2" } } } } } });
                    }
                    oSession.PasswordChecked = true;
                    oSession.Code = SendCode("the login of contract " + oSession.Contract.Number);
                    return Answer(200, new Dictionary<string, object> { { "challenge", "SMS" }, { "link", Links("challenge", Link("/IHB_Mobile/security/sessions/" + oSession.Id + "/challenge")) } });
                case "PUT challenge":
                    if (!oSession.PasswordChecked || Field(oBody, "challenge-response") != oSession.Code) {
                        oSessions.Remove(oSession.Id);
                        return Error(403, "10013", "Der SMS-Code ist falsch.");
                    }
                    oSession.LoggedIn = true;
                    return Answer(200);
                case "GET confirmation":
                    if (oSession.Challenge == null) {
                        return Error(404, "10003", "Keine Bestätigung erwartet.");
                    }
                    if (!oSession.Confirmed) {
                        return Error(550, "10024", "Die Bestätigung in der App steht aus.");
                    }
                    oSession.LoggedIn = true;
                    return Answer(204);
            }
            return Error(404, "10004", "Unbekannter Anmeldeschritt.");
        }

        BankResponse AppConfirm(string cChallenge) {
            foreach (var oSession in oSessions.Values.Where(s => s.Challenge == cChallenge)) {
                oSession.Confirmed = true;
                return Answer(204);
            }
            foreach (var oTransaction in oTransactions.Values.Where(t => t.Challenge == cChallenge)) {
                oTransaction.Confirmed = true;
                return Answer(204);
            }
            return Error(404, "10005", "Unbekannte Challenge.");
        }

        /// <summary>Checks a DTA or pain.001 file and opens its transaction to be signed.</summary>
        BankResponse Upload(Session oSession, Dictionary<string, object> oBody) {
            byte[] aContent;
            try {
                aContent = Convert.FromBase64String(Field(oBody, "fileContentBase64") ?? string.Empty);
            } catch (FormatException) {
                aContent = new byte[0];
            }
            string cType = Field(oBody, "fileType"), cName = Field(oBody, "fileName") ?? "upload", cReason;
            int nOrders = 0, nWrong;
            switch (cType) {
                case "DTA":
                    cReason = DtaFile.Check(Latin1.GetString(aContent), out nOrders, out nWrong);
                    break;
                case "PAIN001":
                    cReason = Pain001File.Check(Encoding.UTF8.GetString(aContent), out nOrders);
                    break;
                default:
                    cReason = "Unbekannter Dateityp " + cType + ".";
                    break;
            }
            if (cReason != null) {
                return Error(422, "50500", "Die Datei " + cName + " wurde abgewiesen: " + cReason);
            }
            var oTransaction = new Transaction { Id = Guid.NewGuid().ToString("N"), FileType = cType, FileName = cName, Content = aContent, Orders = nOrders,
                Total = cType == "DTA" ? DtaTotal(Latin1.GetString(aContent)) : 0m };
            oTransactions[oTransaction.Id] = oTransaction;
            string cTransaction = "/IHB_Mobile/transactions/" + oTransaction.Id;
            if (oSession.Contract.TokenType == "MAUTH") {
                oTransaction.Challenge = NewChallenge("signature of " + cName);
            } else {
                oTransaction.Code = SendCode("the signature of " + cName);
            }
            return Answer(200, new Dictionary<string, object> {
                { "transactionId", oTransaction.Challenge ?? oTransaction.Id }, { "transactionTimeoutInSec", "300" },
                { "title", "Zahlungsdatei " + cName }, { "text", nOrders + " Zahlungen" }, { "challenge", "SMS" },
                { "link", Links("signature", Link(cTransaction + "/signature"), "cancel", Link(cTransaction)) } });
        }

        BankResponse TransactionStep(Session oSession, Transaction oTransaction, string cStep, Dictionary<string, object> oBody) {
            string cExecution = Link("/IHB_Mobile/transactions/" + oTransaction.Id + "/execution");
            switch (cStep) {
                case "PUT signature":
                    if (oTransaction.Code == null || Field(oBody, "challenge-response") != oTransaction.Code) {
                        return Error(403, "10013", "Der SMS-Code ist falsch.");
                    }
                    oTransaction.Signed = true;
                    return Answer(200, new Dictionary<string, object> { { "link", Links("execution", cExecution) } });
                case "GET signature":
                    if (oTransaction.Challenge == null) {
                        return Error(404, "50404", "Die Transaktion wird nicht in der App bestätigt.");
                    }
                    if (!oTransaction.Confirmed) {
                        return Error(550, "10026", "Die Signatur in der App steht aus.");
                    }
                    oTransaction.Signed = true;
                    return Answer(200, new Dictionary<string, object> { { "link", Links("execution", cExecution) } });
                case "PUT execution":
                    if (!oTransaction.Signed) {
                        return Error(403, "50403", "Die Transaktion ist nicht signiert.");
                    }
                    oTransactions.Remove(oTransaction.Id);
                    Keep(oSession.Contract.Number + "-" + BaseName(oTransaction.FileName), oTransaction.Content);
                    if (oTransaction.FileType == "PAIN001") {
                        return Answer(204);
                    }
                    return Answer(200, new Dictionary<string, object> { { "status", "OK" }, { "paymentCount", oTransaction.Orders.ToString(CultureInfo.InvariantCulture) },
                        { "paymentErrorCount", "0" }, { "totalAmount", oTransaction.Total.ToString("0.00", CultureInfo.InvariantCulture) }, { "warningFlagType", new string[0] } });
                case "DELETE ":
                    oTransactions.Remove(oTransaction.Id);
                    return Answer(204);
            }
            return Error(404, "10004", "Unbekannter Transaktionsschritt.");
        }

        /// <summary>A ZIP of the documents of the kind asked that the contract's accounts have not read: one a day of bookings.</summary>
        BankResponse StartDownload(Session oSession, string cType) {
            var oZip = new MemoryStream();
            var oDocuments = new List<string>();
            using (var oArchive = new ZipArchive(oZip, ZipArchiveMode.Create, true)) {
                foreach (string cAccount in oSession.Contract.Accounts) {
                    foreach (var oDay in Bookings(cAccount).Where(b => b.Date <= DateTime.Today).GroupBy(b => b.Date)) {
                        string cName = cType + "_" + cAccount + "_" + oDay.Key.ToString("yyyyMMdd") + (cType == "MT_940" ? ".940" : ".xml");
                        var aBookings = cType == "CAMT_054" ? oDay.Where(b => b.Amount > 0).ToList() : oDay.ToList();
                        if (oRead.Contains(cName) || aBookings.Count == 0 || (cType != "MT_940" && cType != "CAMT_053" && cType != "CAMT_054")) {
                            continue;
                        }
                        string cContent = cType == "MT_940" ? Mt940(cAccount, "CHF", oDay.Key, oDay.Key) : Camt(cType == "CAMT_053", cAccount, aBookings);
                        using (var oEntry = new StreamWriter(oArchive.CreateEntry(cName).Open(), Latin1)) {
                            oEntry.Write(cContent);
                        }
                        oDocuments.Add(cName);
                    }
                }
            }
            if (oDocuments.Count == 0) {
                return Answer(204);
            }
            string cId = Guid.NewGuid().ToString("N");
            oDownloads[cId] = new Download { Zip = oZip.ToArray(), Documents = oDocuments };
            return Page(cId, cType, 1);
        }

        BankResponse Page(string cId, string cType, int nPage) {
            Download oDownload = oDownloads[cId];
            int nOffset = (nPage - 1) * PageSize;
            return Answer(200, new Dictionary<string, object> {
                { "name", cType + ".zip" }, { "size", oDownload.Zip.Length.ToString(CultureInfo.InvariantCulture) }, { "type", cType },
                { "content", Convert.ToBase64String(oDownload.Zip, nOffset, Math.Min(PageSize, oDownload.Zip.Length - nOffset)) },
                { "link", Links("ack", "/IHB_Mobile/downloads/" + cId + "/" + cType + "/" + nPage + "/ack") } });
        }

        /// <summary>GET downloads/id/type/page: a page; POST .../page/ack: the link to the next page, or (204) the documents read.</summary>
        BankResponse DownloadPage(string[] aPath, string cMethod) {
            int nPage;
            Download oDownload;
            if (aPath.Length < 5 || !oDownloads.TryGetValue(aPath[2], out oDownload) || !int.TryParse(aPath[4], out nPage) || nPage < 1 || (nPage - 1) * PageSize >= oDownload.Zip.Length) {
                return Error(404, "60404", "Die Seite ist unbekannt.");
            }
            if (cMethod == "GET" && aPath.Length == 5) {
                return Page(aPath[2], aPath[3], nPage);
            }
            if (cMethod != "POST" || aPath.Length != 6 || aPath[5] != "ack") {
                return Error(404, "10004", "Unbekannte Anfrage.");
            }
            if (nPage * PageSize < oDownload.Zip.Length) {
                return Answer(200, new Dictionary<string, string> { { "@rel", "next" }, { "@href", Link("/IHB_Mobile/downloads/" + aPath[2] + "/" + aPath[3] + "/" + (nPage + 1)) } });
            }
            oRead.UnionWith(oDownload.Documents);
            oDownloads.Remove(aPath[2]);
            return Answer(204);
        }
    }
}
