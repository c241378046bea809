// Stand-in for the Sobaco e-banking server (controlCC) as 020's Sobaco job talks to it: form posts to
// https://<Url>/controlCC/login, contract, mobileNextToken or loginNextCodeCC, downloadMT940,
// downloadBesr (list, file, confirm), transferDta (multipart) and logout, each answered with a
// BEGIN_TRANSMISSION ... END_TRANSMISSION page that names the next URL and the session id, an error
// message when something is wrong, and the data (GOBANKING_DATA, FILE, FILE_LIST).
// The seed folder holds users.txt (one line a user: user name;password;contract[,contract...]; a user
// with more than one contract chooses one), bookings/<account>.csv (an account's statements for the
// days asked are computed from them) and esr/<account>/ (ESR files, listed until confirmed).
// The second factor is the code the bank sends by SMS (mobile) or that the token shows (hard): here it
// is made for each login and printed, as the SMS would bring it. The session is kept in a cookie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Banks.StandIn {
    public sealed class SobacoBank : BankServer {
        sealed class User {
            public string Name, Password;
            public string[] Contracts;
        }

        sealed class Session {
            public string Id;
            public User User;
            public string Contract, Code;
            public bool LoggedIn;
        }

        readonly Dictionary<string, User> oUsers = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        readonly HashSet<string> oConfirmed = new HashSet<string>();

        public SobacoBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("users.txt")) {
                oUsers[a[0]] = new User { Name = a[0], Password = a[1], Contracts = a[2].Split(',').Select(c => c.Trim()).ToArray() };
            }
        }

        static BankResponse Page(Session oSession, string cNextUrl, string cError = null, string cData = null) {
            var oPage = new StringBuilder("<html><body>BEGIN_TRANSMISSION<br>\r\n");
            oPage.Append("BEGIN_URL ").Append(cNextUrl).Append(" END_URL<br>\r\n");
            oPage.Append("BEGIN_SESSION_ID ").Append(oSession == null ? "-" : oSession.Id).Append(" END_SESSION_ID<br>\r\n");
            if (cError != null) {
                oPage.Append("BEGIN_ERROR_MSG ").Append(cError).Append(" END_ERROR_MSG<br>\r\n");
            }
            if (cData != null) {
                oPage.Append("BEGIN_GOBANKING_DATA\r\n").Append(cData).Append("\r\nEND_GOBANKING_DATA<br>\r\n");
            }
            oPage.Append("END_TRANSMISSION</body></html>\r\n");
            return BankResponse.Of(oPage.ToString(), "text/html; charset=utf-8");
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            string cPage = oRequest.Path.Substring(oRequest.Path.LastIndexOf('/') + 1);
            lock (oSessions) {
                Session oSession;
                oSessions.TryGetValue(FormData.Cookie(oRequest, "SBOSESSION") ?? string.Empty, out oSession);
                if (cPage == "transferDta" && oSession != null && oSession.LoggedIn) {
                    return TransferDta(oSession, FormData.Parts(oRequest.Body));
                }
                var oFields = FormData.Fields(oRequest);
                if (cPage == "login") {
                    return Login(oFields);
                }
                if (oSession == null) {
                    return Page(null, "/controlCC/login", "Sitzung abgelaufen.");
                }
                if (cPage == "logout") {
                    oSessions.Remove(oSession.Id);
                    return Page(oSession, "/controlCC/logout");
                }
                if (!oSession.LoggedIn) {
                    switch (cPage) {
                        case "contract":
                            return Contract(oSession, Field(oFields, "contract"));
                        case "mobileNextToken":
                        case "loginNextCodeCC":
                            if (oSession.Code == null || Field(oFields, "exitApplication") == "cancel" || Field(oFields, "nextCode") != oSession.Code) {
                                oSessions.Remove(oSession.Id);
                                return Page(oSession, "/controlCC/login", "Der Code ist ungültig.");
                            }
                            oSession.LoggedIn = true;
                            return Page(oSession, "/controlCC/enterApplication");
                    }
                    return Page(oSession, "/controlCC/login", "Nicht angemeldet.");
                }
                switch (cPage) {
                    case "downloadMT940":
                        return Mt940(oSession, oFields);
                    case "downloadBesr":
                        return Besr(oSession, oFields);
                }
            }
            return BankResponse.Of("Not found", nStatus: 404);
        }

        BankResponse Login(Dictionary<string, string> oFields) {
            User oUser;
            if (!oUsers.TryGetValue(Field(oFields, "username") ?? string.Empty, out oUser) || oUser.Password != Field(oFields, "password")) {
                return Page(null, "/controlCC/login", "Benutzername oder Passwort ungültig.");
            }
            var oSession = new Session { Id = Guid.NewGuid().ToString("N"), User = oUser };
            oSession.Contract = oUser.Contracts.Length == 1 ? oUser.Contracts[0] : null;
            oSessions[oSession.Id] = oSession;
            BankResponse oResponse;
            if (oSession.Contract == null) {
                oResponse = Page(oSession, "/controlCC/contract", null, string.Join("\r\n", oUser.Contracts.Select(c => "<CONTRACT CONTRACT_ID=\"" + c + "\" NAME=\"Vertrag " + c + "\"/>")));
            } else {
                oResponse = NextCode(oSession, Field(oFields, "tokenType"));
            }
            return oResponse.With("Set-Cookie", "SBOSESSION=" + oSession.Id + "; Path=/");
        }

        /// <summary>Sends the code for the second step (printed, as the SMS brings it) and asks for it.</summary>
        BankResponse NextCode(Session oSession, string cTokenType) {
            oSession.Code = SendCode(oSession.User.Name + " (contract " + oSession.Contract + ")");
            return Page(oSession, cTokenType == "hard" ? "/controlCC/loginNextCodeCC" : "/controlCC/mobileNextToken");
        }

        BankResponse Contract(Session oSession, string cContract) {
            if (!oSession.User.Contracts.Contains(cContract)) {
                return Page(oSession, "/controlCC/contract", "Unbekannter Vertrag " + cContract + ".");
            }
            oSession.Contract = cContract;
            return NextCode(oSession, "mobile");
        }

        /// <summary>The statements of the account for the days asked, computed from its bookings.</summary>
        BankResponse Mt940(Session oSession, Dictionary<string, string> oFields) {
            string cAccount = Field(oFields, "accountMT940ByUser") ?? string.Empty;
            DateTime dFrom, dTo;
            if (!DateTime.TryParseExact(Field(oFields, "dateFromMT940"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dFrom)
                || !DateTime.TryParseExact(Field(oFields, "dateToMT940"), "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dTo)) {
                return Page(oSession, "/controlCC/downloadMT940", "Ungültiges Datum.");
            }
            if (cAccount.IndexOfAny(new[] { '/', '\\', '.' }) >= 0 || !File.Exists(Path.Combine(Folder, "bookings", cAccount + ".csv"))) {
                return Page(oSession, "/controlCC/downloadMT940", "Konto " + cAccount + " unbekannt.");
            }
            string cStatements = Mt940(cAccount, "CHF", dFrom, dTo);
            if (cStatements.Length == 0) {
                return Page(oSession, "/controlCC/downloadMT940", "Kein MT940 ist verfügbar.");
            }
            return Page(oSession, "/controlCC/downloadMT940", null, "BEGIN_FILE\r\n" + cStatements + "END_FILE");
        }

        /// <summary>ESR files of an account: the list of those not yet confirmed, one file, or the confirmation.</summary>
        BankResponse Besr(Session oSession, Dictionary<string, string> oFields) {
            string cAccount = Field(oFields, "accountBesrByUser") ?? string.Empty;
            string cFolder = Path.Combine("esr", cAccount);
            string[] aFiles = cAccount.Length > 0 && cAccount.IndexOfAny(new[] { '/', '\\', '.' }) < 0 ? Files(cFolder).Select(Path.GetFileName).ToArray() : new string[0];
            // The job sends the file name as the list gave it: FILE_NAME="name".
            string cName = Regex.Replace(Field(oFields, "besrFileName") ?? string.Empty, "^FILE_NAME=\"(.*)\"$", "$1");
            switch (Field(oFields, "func")) {
                case "downloadBesrList":
                    var aOpen = aFiles.Where(c => !oConfirmed.Contains(cAccount + "/" + c)).Select(c => "FILE_NAME=\"" + c + "\" ");
                    return Page(oSession, "/controlCC/downloadBesr", null, "BEGIN_FILE_LIST\r\n" + string.Join("\r\n", aOpen) + "\r\nEND_FILE_LIST");
                case "downloadBesrFile":
                    if (!aFiles.Contains(cName)) {
                        return Page(oSession, "/controlCC/downloadBesr", "Datei " + cName + " nicht gefunden.");
                    }
                    return Page(oSession, "/controlCC/downloadBesr", null, "BEGIN_FILE\r\n" + File.ReadAllText(Path.Combine(Folder, cFolder, cName)).TrimEnd('\r', '\n') + "\r\nEND_FILE");
                case "confirmESRTransfer":
                    if (!aFiles.Contains(cName) || Field(oFields, "acknowledgeESR") != "OK") {
                        return Page(oSession, "/controlCC/downloadBesr", "Datei " + cName + " nicht bestätigt.");
                    }
                    oConfirmed.Add(cAccount + "/" + cName);
                    return Page(oSession, "/controlCC/downloadBesr");
            }
            return Page(oSession, "/controlCC/downloadBesr", "Unbekannte Funktion.");
        }

        /// <summary>Takes a DTA file (part dtaFile), keeps it, and answers what DtaFile finds.</summary>
        BankResponse TransferDta(Session oSession, List<FormPart> oParts) {
            FormPart oFile = FormData.Part(oParts, "dtaFile", true);
            if (oFile == null) {
                return Page(oSession, "/controlCC/transferDta", "Keine Datei erhalten.");
            }
            Keep(oFile.FileName, oFile.Content);
            int nOrders, nWrong;
            string cReason = DtaFile.Check(oFile.Text, out nOrders, out nWrong);
            string cSummary = "Datei " + oFile.FileName + " (Vertrag " + oSession.Contract + "): " + nOrders + " Aufträge, " + nWrong + " fehlerhafte Segmente.";
            return Page(oSession, "/controlCC/transferDta", cReason == null ? null : "Datei abgewiesen: " + cReason, cSummary);
        }
    }
}
