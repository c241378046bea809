// Stand-in for the DirectNet offline client interface (DXI) as 020's DirectNet job talks to it: one
// url-encoded form field requestXML=<DxiRequest> a POST (to dn/c/cls/dxi21/xmlauth,
// dn/c/d/dxi20/serviceinterface.do or, with the existing setting [DirectNetTest] OverrideUrl of
// isclnt.config.txt, all to one URL), each answered with a <DxiResponse> (TransactionResult,
// ResponseContent); an empty POST logs off.
// - Login: DxiLoginRequest (identification and Base64 password; answers the user's tokens, code 1),
//   DxiLoginTokenSelectionRequest (sends the code by SMS, code 2 with the challenge; for a securesign
//   token the challenge is a PNG image, Base64, that shows the code, which its device reads from it),
//   DxiLoginChallengeRequest (the code; code 0, or 3 with the contract collections to choose from),
//   DxiLoginContractCollectionSelectionRequest (code 4 for a user holding an initial password), and
//   DxiLoginChangeInitialPasswordRequest (the current password and twice the new one, 6 to 30
//   characters, Base64: code 5 with the collections, the new password taking the old one's place).
//   A request whose ClientTimestamp is more than an hour off the bank's clock is refused (999).
// - MT940 and ESR files (MT940GetFilelistRequest / ZedGetFilelistRequest, the download and the status
//   update that confirms it), computed from the bookings of the chosen collection's accounts;
//   DtaUploadFileRequest (DTA or pain.001, kept under received/ unless refused); e-documents
//   (EDocsGetFilelistRequest, EDocsDownloadFileRequest with the list's modify ticket, the content as
//   hexadecimal text, EDocsStatusUpdateRequest). Requests of a session that is not logged in get 998.
// Seed folder: users.txt (identification;password;tokens separated by commas, each its type or
// type:name (the name is the type when none is given);contract collections separated by
// commas;accounts separated by commas[;initial: the password must be changed]), bookings/<account>.csv
// (see BankServer.Bookings) and edoc/<account>/ (e-documents, dated by their last write time). The SMS
// code (a securesign token's too) is made for each login and printed, as the SMS would bring it. The
// session is kept in a cookie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class DirectNetBank : BankServer {
        sealed class User {
            public string Id, Password;
            public string[] Collections, Accounts;
            /// <summary>The tokens in their order (the index), each its type and name.</summary>
            public KeyValuePair<string, string>[] Tokens;
            public bool Initial;
        }

        sealed class Session {
            public string Id, Code, Collection;
            public User User;
            public bool CodeSent, LoggedIn;
            /// <summary>The e-documents of the last list, by id: their file and modify ticket.</summary>
            public Dictionary<string, KeyValuePair<string, string>> Documents = new Dictionary<string, KeyValuePair<string, string>>();
        }

        readonly Dictionary<string, User> oUsers = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        /// <summary>The last day confirmed per "mt940|account" or "esr|account", and the e-documents confirmed.</summary>
        readonly Dictionary<string, DateTime> oConfirmedUntil = new Dictionary<string, DateTime>();
        readonly HashSet<string> oConfirmedDocuments = new HashSet<string>();

        public DirectNetBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("users.txt")) {
                oUsers[a[0]] = new User {
                    Id = a[0], Password = a[1],
                    Tokens = a[2].Split(',').Select(c => c.Trim().Split(':')).Select(t => new KeyValuePair<string, string>(t[0], t[t.Length - 1])).ToArray(),
                    Collections = a[3].Split(',').Select(c => c.Trim()).ToArray(),
                    Accounts = a[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray(),
                    Initial = a.Length > 5 && a[5] == "initial"
                };
            }
        }

        static BankResponse Dxi(XElement oRequest, int nCode, string cDescription, params object[] aContent) {
            XElement oAsked = oRequest == null ? null : oRequest.Element("RequestContent");
            var oResponse = new XElement("DxiResponse",
                new XElement("TransactionResult", new XElement("ResultCode", nCode), new XElement("ResultDescription", cDescription)),
                new XElement("ResponseContent",
                    new XElement("ServerTimestamp", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    new XElement("TransactionID", oAsked == null ? string.Empty : (string)oAsked.Element("TransactionID")),
                    new XElement("Transaction", oAsked == null ? string.Empty : (string)oAsked.Element("Transaction")),
                    aContent));
            return BankResponse.Of("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + oResponse.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            lock (oSessions) {
                Session oSession;
                oSessions.TryGetValue(FormData.Cookie(oRequest, "DXISESSION") ?? string.Empty, out oSession);
                string cBody = oRequest.Text;
                if (oRequest.Method != "POST") {
                    return BankResponse.Of("Not found", nStatus: 404);
                }
                if (cBody.Length == 0 || oRequest.Path.EndsWith("/logout.do", StringComparison.Ordinal)) {
                    if (oSession != null) {
                        oSessions.Remove(oSession.Id);
                    }
                    return BankResponse.Of("<html><body>Sie wurden abgemeldet.</body></html>", "text/html; charset=utf-8");
                }
                XElement oXml;
                try {
                    oXml = XDocument.Parse(cBody.StartsWith("requestXML=", StringComparison.Ordinal) ? FormData.Fields(cBody)["requestXML"] : cBody).Root;
                } catch (XmlException e) {
                    return Dxi(null, 999, "Ungültige Anfrage: " + e.Message);
                }
                DateTime dClient;
                if (!DateTime.TryParseExact((string)oXml.Element("RequestContent")?.Element("ClientTimestamp"), "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dClient)
                    || Math.Abs((DateTime.Now - dClient).TotalHours) > 1) {
                    return Dxi(oXml, 999, "Der Zeitstempel der Anfrage ist ungültig.");
                }
                XElement oAsked = (oXml.Element("RequestContent") ?? new XElement("RequestContent")).Elements()
                    .FirstOrDefault(e => e.Name != "ClientTimestamp" && e.Name != "TransactionID" && e.Name != "Transaction") ?? new XElement("None");
                switch (oAsked.Name.LocalName) {
                    case "DxiLoginRequest":
                        return Login(oXml, oSession, oAsked);
                    case "DxiLoginTokenSelectionRequest":
                    case "DxiLoginChallengeRequest":
                    case "DxiLoginContractCollectionSelectionRequest":
                    case "DxiLoginChangeInitialPasswordRequest":
                        if (oSession == null) {
                            return Dxi(oXml, 998, "Die Sitzung ist ungültig.");
                        }
                        return LoginStep(oXml, oSession, oAsked);
                }
                if (oSession == null || !oSession.LoggedIn) {
                    return Dxi(oXml, 998, "Die Sitzung ist ungültig. Bitte melden Sie sich an.");
                }
                switch (oAsked.Name.LocalName) {
                    case "MT940GetFilelistRequest":
                    case "ZedGetFilelistRequest":
                        return FileList(oXml, oSession, oAsked.Name.LocalName.StartsWith("MT940") ? "mt940" : "esr");
                    case "MT940DownloadFileRequest":
                    case "ZedDownloadFileRequest":
                        return FileDownload(oXml, oSession, oAsked, oAsked.Name.LocalName.StartsWith("MT940") ? "mt940" : "esr");
                    case "MT940StatusUpdateRequest":
                    case "ZedStatusUpdateRequest":
                        return FileConfirm(oXml, oSession, oAsked.Elements().First(), oAsked.Name.LocalName.StartsWith("MT940") ? "mt940" : "esr");
                    case "DtaUploadFileRequest":
                        return Upload(oXml, oSession, oAsked);
                    case "EDocsGetFilelistRequest":
                        return DocumentList(oXml, oSession);
                    case "EDocsDownloadFileRequest":
                        return DocumentDownload(oXml, oSession, oAsked);
                    case "EDocsStatusUpdateRequest":
                        return DocumentConfirm(oXml, oSession, oAsked);
                }
                return Dxi(oXml, 999, "Unbekannte Anfrage " + oAsked.Name.LocalName + ".");
            }
        }

        /// <summary>A password of the request, sent as Base64 of its UTF-8 bytes (null when it is not).</summary>
        static string Password(XElement oAsked, string cName) {
            try {
                return Encoding.UTF8.GetString(Convert.FromBase64String((string)oAsked.Element(cName) ?? string.Empty));
            } catch (FormatException) {
                return null;
            }
        }

        BankResponse Login(XElement oXml, Session oSession, XElement oAsked) {
            User oUser;
            if (!oUsers.TryGetValue((string)oAsked.Element("IdentID") ?? string.Empty, out oUser) || oUser.Password != Password(oAsked, "Password")) {
                return Dxi(oXml, 10, "Identifikation oder Passwort ungültig.");
            }
            if (oSession != null) {
                oSessions.Remove(oSession.Id);
            }
            oSession = new Session { Id = Guid.NewGuid().ToString("N"), User = oUser };
            oSessions[oSession.Id] = oSession;
            return Dxi(oXml, 1, "Bitte wählen Sie ein Sicherheitsmittel.",
                new XElement("DxiLoginResponse", oUser.Tokens.Select((t, i) => new XElement("Token", new XAttribute("index", i), new XAttribute("type", t.Key), t.Value))))
                .With("Set-Cookie", "DXISESSION=" + oSession.Id + "; Path=/");
        }

        BankResponse LoginStep(XElement oXml, Session oSession, XElement oAsked) {
            switch (oAsked.Name.LocalName) {
                case "DxiLoginTokenSelectionRequest":
                    int nToken;
                    if (!int.TryParse((string)oAsked.Element("TokenIndex"), out nToken) || nToken < 0 || nToken >= oSession.User.Tokens.Length) {
                        return Dxi(oXml, 13, "Unbekanntes Sicherheitsmittel.");
                    }
                    string cType = oSession.User.Tokens[nToken].Key;
                    oSession.Code = SendCode(oSession.User.Id);
                    oSession.CodeSent = true;
                    if (cType == "securesign") {
                        return Dxi(oXml, 2, "Bitte lesen Sie das Bild mit Ihrem SecureSign-Gerät.",
                            new XElement("DxiLoginTokenSelectionResponse", new XElement("TokenType", cType), new XElement("TokenDesc", "SecureSign"), new XElement("TokenChallenge", CodePicture(oSession.Code))));
                    }
                    return Dxi(oXml, 2, "Bitte geben Sie den Code ein, den Sie per SMS erhalten haben.",
                        new XElement("DxiLoginTokenSelectionResponse", new XElement("TokenType", cType), new XElement("TokenDesc", "SMS"), new XElement("TokenChallenge", string.Empty)));
                case "DxiLoginChallengeRequest":
                    if (!oSession.CodeSent || (string)oAsked.Element("Secret") != oSession.Code) {
                        oSessions.Remove(oSession.Id);
                        return Dxi(oXml, 11, "Der Code ist ungültig.");
                    }
                    if (oSession.User.Collections.Length == 1 && !oSession.User.Initial) {
                        oSession.Collection = oSession.User.Collections[0];
                        oSession.LoggedIn = true;
                        return Dxi(oXml, 0, "Anmeldung erfolgreich.");
                    }
                    oSession.CodeSent = false;
                    return Dxi(oXml, 3, "Bitte wählen Sie eine Vertragssammlung.", Collections(oSession.User));
                case "DxiLoginContractCollectionSelectionRequest":
                    int nIndex;
                    if (oSession.Code == null || oSession.CodeSent || !int.TryParse((string)oAsked.Element("ContractCollectionIndex"), out nIndex) || nIndex < 0 || nIndex >= oSession.User.Collections.Length) {
                        return Dxi(oXml, 14, "Die Vertragssammlung ist ungültig.");
                    }
                    oSession.Collection = oSession.User.Collections[nIndex];
                    if (oSession.User.Initial) {
                        return Dxi(oXml, 4, "Bitte ändern Sie Ihr Initialpasswort.");
                    }
                    oSession.LoggedIn = true;
                    return Dxi(oXml, 0, "Anmeldung erfolgreich.");
            }
            string cNew = Password(oAsked, "NewPassword1");
            if (oSession.Collection == null || !oSession.User.Initial || Password(oAsked, "Password") != oSession.User.Password
                || cNew == null || cNew != Password(oAsked, "NewPassword2") || cNew.Length < 6 || cNew.Length > 30) {
                return Dxi(oXml, 12, "Das neue Passwort wurde abgewiesen.");
            }
            oSession.User.Password = cNew;
            oSession.User.Initial = false;
            return Dxi(oXml, 5, "Das Passwort wurde geändert. Bitte wählen Sie eine Vertragssammlung.", Collections(oSession.User));
        }

        static IEnumerable<XElement> Collections(User oUser) {
            return oUser.Collections.Select((c, i) => new XElement("ContractCollection", new XAttribute("index", i), new XAttribute("alias", c), new XCData(c)));
        }

        /// <summary>The days of an account's bookings after those confirmed: MT940 statements, or ESR records of its credits with a 27-digit reference.</summary>
        List<Booking> Open(string cKind, string cAccount) {
            DateTime dConfirmed;
            oConfirmedUntil.TryGetValue(cKind + "|" + cAccount, out dConfirmed);
            return Bookings(cAccount).Where(b => b.Date > dConfirmed && b.Date <= DateTime.Today
                && (cKind == "mt940" || b.IsEsrCredit)).ToList();
        }

        BankResponse FileList(XElement oXml, Session oSession, string cKind) {
            var aEntries = new List<XElement>();
            foreach (string cAccount in oSession.User.Accounts) {
                var aOpen = Open(cKind, cAccount);
                if (aOpen.Count > 0) {
                    string cDay = aOpen.Last().Date.ToString("yyyyMMdd");
                    aEntries.Add(new XElement(cKind == "mt940" ? "MT940FileListEntry" : "ZedFileListEntry",
                        new XElement("AccountNumber", cAccount), new XElement("Filename", cAccount + "_" + cDay + (cKind == "mt940" ? ".940" : ".v11")),
                        new XElement("FileStatus", "new"), new XElement("Date", aOpen.Last().Date.ToString("yyyy.MM.dd")), new XElement("Size", aOpen.Count),
                        new XElement("FileID", cKind + "-" + cAccount + "-" + cDay)));
                }
            }
            if (aEntries.Count == 0) {
                return Dxi(oXml, 102, "Keine neuen Dateien vorhanden.");
            }
            return Dxi(oXml, 0, "OK", new XElement(cKind == "mt940" ? "MT940GetFilelistResponse" : "ZedGetFilelistResponse", aEntries));
        }

        /// <summary>The file a list named: the account's open statements (or ESR records) up to its day.</summary>
        BankResponse FileDownload(XElement oXml, Session oSession, XElement oAsked, string cKind) {
            string cAccount = (string)oAsked.Element("AccountNumber") ?? string.Empty, cName = (string)oAsked.Element("Filename") ?? string.Empty;
            DateTime dDay;
            if (!oSession.User.Accounts.Contains(cAccount) || !cName.StartsWith(cAccount + "_", StringComparison.Ordinal)
                || !DateTime.TryParseExact(Path.GetFileNameWithoutExtension(cName).Substring(cAccount.Length + 1), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dDay)) {
                return Dxi(oXml, 101, "Die Datei " + cName + " ist nicht vorhanden.");
            }
            var aOpen = Open(cKind, cAccount).Where(b => b.Date <= dDay).ToList();
            string cContent = cKind == "mt940"
                ? string.Concat(aOpen.GroupBy(b => b.Date).Select(g => Mt940(cAccount, "CHF", g.Key, g.Key)))
                : EsrRecords(aOpen);
            var oFile = new XElement(cKind == "mt940" ? "MT940File" : "ZedFile", new XElement("Filename", cName), new XElement("FileContent", cContent));
            return Dxi(oXml, 0, "OK", new XElement(cKind == "mt940" ? "MT940DownloadFileResponse" : "ZedDownloadFileResponse", new XElement("NumberOfFiles", aOpen.Count == 0 ? 0 : 1), aOpen.Count == 0 ? null : oFile));
        }

        BankResponse FileConfirm(XElement oXml, Session oSession, XElement oFile, string cKind) {
            string[] aId = ((string)oFile.Element("FileID") ?? string.Empty).Split('-');
            DateTime dDay;
            if (aId.Length != 3 || aId[0] != cKind || !oSession.User.Accounts.Contains(aId[1]) || (string)oFile.Element("DownloadStatus") != "successful"
                || !DateTime.TryParseExact(aId[2], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dDay)) {
                return Dxi(oXml, 101, "Die Datei " + (string)oFile.Element("Filename") + " ist nicht vorhanden.");
            }
            oConfirmedUntil[cKind + "|" + aId[1]] = dDay;
            return Dxi(oXml, 0, "Der Empfang wurde bestätigt.");
        }

        /// <summary>Keeps a DTA file, or a pain.001 sent as XML; refuses one whose content is not of its kind.</summary>
        BankResponse Upload(XElement oXml, Session oSession, XElement oAsked) {
            string cName = (string)oAsked.Element("Filename") ?? "upload", cContent = (string)oAsked.Element("DtaContent") ?? string.Empty;
            int nOrders, nWrong;
            string cReason = cContent.Contains("<?xml") ? Pain001File.Check(cContent, out nOrders) : DtaFile.Check(cContent, out nOrders, out nWrong);
            if (cReason != null) {
                return Dxi(oXml, 20, "Die Datei " + cName + " wurde abgewiesen: " + cReason);
            }
            string cKept = Keep(oSession.User.Id + "-" + BaseName(cName), Latin1.GetBytes(cContent));
            return Dxi(oXml, 0, "Die Datei " + cName + " wurde übernommen (" + nOrders + " Aufträge, " + (string)oAsked.Element("DtaExecutionType") + ").",
                new XElement("DtaUploadFileResponse", new XElement("FileStatus", "received"), new XElement("ProtocolURL", "/dn/c/d/protocol/" + Path.GetFileName(cKept))));
        }

        /// <summary>The e-documents of the collection's accounts not yet confirmed, each with a new modify ticket.</summary>
        BankResponse DocumentList(XElement oXml, Session oSession) {
            oSession.Documents.Clear();
            var aEntries = new List<XElement>();
            foreach (string cAccount in oSession.User.Accounts) {
                foreach (string cFile in Files(Path.Combine("edoc", cAccount))) {
                    string cId = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(cAccount + "/" + Path.GetFileName(cFile)))).Replace("-", string.Empty).Substring(0, 16);
                    if (oConfirmedDocuments.Contains(cId)) {
                        continue;
                    }
                    string cTicket = Guid.NewGuid().ToString("N");
                    oSession.Documents[cId] = new KeyValuePair<string, string>(cFile, cTicket);
                    aEntries.Add(new XElement("EDocsFileListEntry", new XElement("DocumentID", cId), new XElement("OwnerCif", oSession.User.Id), new XElement("AccountNumber", cAccount),
                        new XElement("RecipientCif", oSession.User.Id), new XElement("Importance", "normal"), new XElement("DocumentType", "statement"),
                        new XElement("Filename", Path.GetFileName(cFile)), new XElement("DateofIssue", File.GetLastWriteTime(cFile).ToString("yyyy-MM-dd")),
                        new XElement("DocumentStatus", "0"), new XElement("Currency", "CHF"), new XElement("Amount", "0"), new XElement("DocIdChar", "A"), new XElement("ModifyTicket", cTicket)));
                }
            }
            return Dxi(oXml, 0, "OK", new XElement("EDocsGetFilelistResponse", aEntries));
        }

        bool Ticketed(Session oSession, string cId, string cTicket, out string cFile) {
            KeyValuePair<string, string> oDocument;
            cFile = oSession.Documents.TryGetValue(cId ?? string.Empty, out oDocument) && oDocument.Value == cTicket ? oDocument.Key : null;
            return cFile != null;
        }

        BankResponse DocumentDownload(XElement oXml, Session oSession, XElement oAsked) {
            string cFile;
            if (!Ticketed(oSession, (string)oAsked.Element("DocumentID"), (string)oAsked.Element("ModifyTicket"), out cFile)) {
                return Dxi(oXml, 30, "Das Dokument " + (string)oAsked.Element("DocumentID") + " ist nicht vorhanden oder sein Ticket ist ungültig.");
            }
            return Dxi(oXml, 0, "OK", new XElement("EDocsDownloadFileResponse", new XElement("NumberOfFiles", 1),
                new XElement("EDocsFile", new XElement("Filename", Path.GetFileName(cFile)), new XElement("FileContent", BitConverter.ToString(File.ReadAllBytes(cFile)).Replace("-", string.Empty)))));
        }

        BankResponse DocumentConfirm(XElement oXml, Session oSession, XElement oAsked) {
            foreach (XElement oFile in oAsked.Elements("EDocsFile")) {
                string cFile, cId = (string)oFile.Element("DocumentID");
                if (!Ticketed(oSession, cId, (string)oFile.Element("ModifyTicket"), out cFile) || (string)oFile.Element("DownloadStatus") != "successful") {
                    return Dxi(oXml, 30, "Das Dokument " + cId + " ist nicht vorhanden oder sein Ticket ist ungültig.");
                }
                oConfirmedDocuments.Add(cId);
            }
            return Dxi(oXml, 0, "Der Status wurde gespeichert.");
        }
    }
}
