// Stand-in for a CyberIbis e-banking server (the jobs' <Url> is localhost:PORT/cyberibis/), as 020's
// CyberIbis job talks to it: login.firststep.jspa (contract and password; it answers the position of
// the next code on the contract's printed list), login.secondstep.jspa (that code; it answers the
// security token), mt940Download.download.jspa, besrDownload.download.jspa, dtaUpload.jspa (multipart,
// with the token) and logout.jspa. Every answer carries the job's marker <!-- COMFORTLINK STATUS=n ... -->.
// The seed folder holds logins.txt (one line a contract: CyberIbisId;contract;password;list id;the
// list's codes separated by blanks), bookings/<account>.csv (the statements give the days not yet
// delivered to the contract) and esr/ (ESR/BESR files, each delivered once per contract). The session
// is kept in a cookie.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Banks.StandIn {
    public sealed class CyberIbisBank : BankServer {
        sealed class Login {
            public string BankId, Contract, Password, ListId;
            public string[] Codes;
            public int NextPosition = 1;
            public HashSet<string> Delivered = new HashSet<string>();
            public Dictionary<string, DateTime> Delivered940 = new Dictionary<string, DateTime>();
        }

        sealed class Session {
            public Login Login;
            public int Position;
            public string Token;
        }

        readonly Dictionary<string, Login> oLogins = new Dictionary<string, Login>();
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();

        public CyberIbisBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("logins.txt")) {
                oLogins[a[0] + "/" + a[1]] = new Login {
                    BankId = a[0], Contract = a[1], Password = a[2], ListId = a[3], Codes = a[4].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                };
            }
        }

        /// <summary>The code at the given position of the contract's list, as the user reads it off the printed list.</summary>
        public string ListCode(string cBankId, string cContract, int nPosition) {
            return oLogins[cBankId + "/" + cContract].Codes[nPosition - 1];
        }

        static BankResponse Page(string cStatus, string cBody = "") {
            return BankResponse.Of("<html><body>\r\n<!-- COMFORTLINK STATUS=" + cStatus + "-->\r\n" + cBody + "</body></html>\r\n", "text/html; charset=ISO-8859-1");
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            var oFields = FormData.Fields(oRequest);
            string cPage = oRequest.Path.Substring(oRequest.Path.LastIndexOf('/') + 1);
            Session oSession;
            lock (oSessions) {
                oSessions.TryGetValue(FormData.Cookie(oRequest, "CIBSESSION") ?? string.Empty, out oSession);
                if (cPage == "login.firststep.jspa") {
                    return FirstStep(oFields);
                }
                if (oSession == null) {
                    return Page("99999 ", "Keine Sitzung.");
                }
                if (cPage == "login.secondstep.jspa") {
                    return SecondStep(oSession, oFields);
                }
                if (cPage == "logout.jspa") {
                    oSessions.Remove(oSessions.First(s => s.Value == oSession).Key);
                    return Page("0 ");
                }
                if (oSession.Token == null) {
                    return Page("99999 ", "Nicht angemeldet.");
                }
                switch (cPage) {
                    case "mt940Download.download.jspa":
                        return Mt940(oSession.Login, oFields);
                    case "besrDownload.download.jspa":
                        return Besr(oSession.Login, oFields, UntilDate(oFields));
                    case "dtaUpload.jspa":
                        return Upload(oSession, FormData.Parts(oRequest.Body));
                }
            }
            return BankResponse.Of("Not found", nStatus: 404);
        }

        BankResponse FirstStep(Dictionary<string, string> oFields) {
            Login oLogin;
            if (!oLogins.TryGetValue(Field(oFields, "bank") + "/" + Field(oFields, "contractId"), out oLogin) || oLogin.Password != Field(oFields, "password")) {
                return Page("1 ", "Vertrag oder Passwort falsch.");
            }
            var oSession = new Session { Login = oLogin, Position = oLogin.NextPosition };
            string cId = Guid.NewGuid().ToString("N");
            oSessions[cId] = oSession;
            return Page("0 OTPPOSITION=" + oSession.Position + " OTPLISTID=" + oLogin.ListId + " ",
                "Bitte Code Nr. " + oSession.Position + " der Liste " + oLogin.ListId + " eingeben.")
                .With("Set-Cookie", "CIBSESSION=" + cId + "; Path=/");
        }

        BankResponse SecondStep(Session oSession, Dictionary<string, string> oFields) {
            Login oLogin = oSession.Login;
            if (Field(oFields, "oneTimePwd") != oLogin.Codes[oSession.Position - 1]) {
                return Page("1 ", "Code falsch.");
            }
            // A code is used once: the next login asks for the next position of the list.
            oLogin.NextPosition = oSession.Position % oLogin.Codes.Length + 1;
            oSession.Token = Guid.NewGuid().ToString("N");
            return Page("0 SECURITYTOKEN=" + oSession.Token);
        }

        /// <summary>originalUntilDate{Day,Month,Year} of a BESR request as yyMMdd.</summary>
        static string UntilDate(Dictionary<string, string> oFields) {
            int nDay, nMonth, nYear;
            if (!int.TryParse(Field(oFields, "originalUntilDateDay"), out nDay) || !int.TryParse(Field(oFields, "originalUntilDateMonth"), out nMonth)
                || !int.TryParse(Field(oFields, "originalUntilDateYear"), out nYear)) {
                return "999999";
            }
            return new DateTime(nYear, nMonth, nDay).ToString("yyMMdd");
        }

        static string Account(Dictionary<string, string> oFields) {
            return (Field(oFields, "accountAndBCN") ?? "all@all").Split('@')[0];
        }

        static BankResponse Data(StringBuilder oContent) {
            if (oContent.Length == 0) {
                return Page("1 ", "Keine Daten vorhanden.");
            }
            return BankResponse.Of(oContent.ToString(), "text/plain; charset=ISO-8859-1");
        }

        /// <summary>
        /// MT940 statements of the account asked (accountAndBCN=account@clearing, all@all for every
        /// account) for the booking days not yet delivered to the contract, up to today.
        /// </summary>
        BankResponse Mt940(Login oLogin, Dictionary<string, string> oFields) {
            string cAccount = Account(oFields);
            var oContent = new StringBuilder();
            foreach (string cBooked in Accounts()) {
                DateTime dLast;
                if (cAccount != "all" && cAccount != cBooked) {
                    continue;
                }
                oLogin.Delivered940.TryGetValue(cBooked, out dLast);
                oContent.Append(Mt940(cBooked, "CHF", dLast.AddDays(1), DateTime.Today));
                oLogin.Delivered940[cBooked] = DateTime.Today;
            }
            return Data(oContent);
        }

        /// <summary>
        /// The seeded ESR files not yet delivered to the contract, for the account asked, when their
        /// last credit date (columns 72-77 of a record) is not after the date asked.
        /// </summary>
        BankResponse Besr(Login oLogin, Dictionary<string, string> oFields, string cUntil) {
            string cAccount = Account(oFields);
            var oContent = new StringBuilder();
            foreach (string cFile in Files("esr")) {
                string cText = File.ReadAllText(cFile, Latin1);
                if (oLogin.Delivered.Contains(cFile) || (cAccount != "all" && !cText.Contains(cAccount))
                    || cText.Split('\n').Where(c => c.Length >= 77 && !c.StartsWith("999")).Any(c => string.CompareOrdinal(c.Substring(71, 6), cUntil) > 0)) {
                    continue;
                }
                oLogin.Delivered.Add(cFile);
                oContent.Append(cText.TrimEnd('\r', '\n')).Append("\r\n");
            }
            return Data(oContent);
        }

        /// <summary>
        /// Takes a DTA file (the token must be the session's) and keeps it: status 0 when DtaFile finds
        /// it right, 1 when some segments are wrong, 999 when it is unusable.
        /// </summary>
        BankResponse Upload(Session oSession, List<FormPart> oParts) {
            FormPart oToken = FormData.Part(oParts, "currentToken");
            FormPart oFile = FormData.Part(oParts, "file", true);
            if (oToken == null || oToken.Text != oSession.Token) {
                return Page("99999 ", "Ungültiges Sicherheitstoken.");
            }
            if (oFile == null) {
                return Page("999 ", "Keine Datei erhalten.");
            }
            Keep(oFile.FileName, oFile.Content);
            int nOrders, nWrong;
            string cReason = DtaFile.Check(oFile.Text, out nOrders, out nWrong);
            string cSummary = "<p>Datei " + oFile.FileName + ": " + nOrders + " Aufträge, " + nWrong + " fehlerhafte Segmente.</p>\r\n";
            if (cReason != null) {
                return Page("999 ", cSummary + "Alle Aufträge abgewiesen: " + cReason);
            }
            return Page(nWrong > 0 ? "1 " : "0 ", cSummary);
        }
    }
}
