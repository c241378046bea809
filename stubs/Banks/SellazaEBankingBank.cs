// Stand-in for the SellazaEBanking e-banking server as 020's SellazaEBanking jobs talk to it (server
// types 3 and 4: the paths are taken as they come, by their last parts):
// - .../offlinetool/ (form posts): contractid and password (CID_NUM and PWD for type 3) open a login
//   and answer its second step, AuthType 4 for a mTAN contract (the code is sent by SMS) or the
//   position on the contract's matrix card (ChallengeNoNew, ListNo); TAN (TAN0) is that code. A code
//   contract whose password is empty gives its initial password: its second step comes with
//   ErrorCode 5 (a new password must be defined), and TAN with NewPassword (Base64), which takes the
//   password's place. A soft certificate login (password, new_password, both Base64) comes over TLS
//   with the contract's certificate as client certificate, which identifies the contract; a
//   certificate not yet activated (ErrorCode 1) is activated with its codes (codeA, codeB), then
//   logged in with its initial password, which the new password replaces.
// - root/extras/sessionstatus (ErrorCode 0 while the session lives), root/extras/logout.
// - root/datatransfer/mt940download and esrdownload (MT940 statements and ESR records computed from
//   the bookings of the contract's accounts; DataType new: the days not yet fetched, old: those
//   fetched, all: both, within StartDate..EndDate), dta-upload (multipart, part DTAFileName: kept under
//   received/ unless refused, with the payment counts and FileStatus 1 when SignImmediate is 1, which
//   signs it at once, 0 when it waits to be signed); the other downloads find nothing (5000).
// Answers are <Response> with ErrorCode, StatusMsg or ErrorDescription and the data.
// Seed folder: contracts.txt (contract;password;MTAN, EMATRIX or SOFTCERT;accounts separated by
// commas[;initial password, for a contract whose password is empty until its first login[;code A;code
// B] for a soft certificate]), matrix/<contract>.txt (the matrix card: its number, then one line a
// row: letter;codes), <contract>.cer (a soft certificate) and bookings/<account>.csv (see
// BankServer.Bookings). The SMS code is made for each login and printed, as the SMS would bring it.
// The session is kept in a cookie; each answer closes its connection, so each request shows its own
// client certificate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class SellazaEBankingBank : BankServer {
        sealed class Contract {
            public string Number, Password, Auth, Initial, CodeA, CodeB;
            public string[] Accounts;
        }

        sealed class Session {
            public string Id, Code;
            public Contract Contract;
            public bool LoggedIn;
        }

        [ThreadStatic]
        static X509Certificate oClientCertificate;

        readonly Dictionary<string, Contract> oContracts = new Dictionary<string, Contract>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        /// <summary>The last day fetched per "mt940|account" or "esr|account".</summary>
        readonly Dictionary<string, DateTime> oFetchedUntil = new Dictionary<string, DateTime>();
        readonly Random oRandom = new Random();

        public SellazaEBankingBank(string cFolder) : base(cFolder) {
            ClientCertificates = true;
            foreach (string[] a in Table("contracts.txt")) {
                oContracts[a[0]] = new Contract {
                    Number = a[0], Password = a[1], Auth = a[2],
                    Accounts = a[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray(),
                    Initial = a.Length > 4 ? a[4] : null, CodeA = a.Length > 5 ? a[5] : null, CodeB = a.Length > 6 ? a[6] : null
                };
            }
        }

        /// <summary>The code at a position (row letter and column, e.g. B3) of the contract's matrix card, as its holder reads it.</summary>
        public string MatrixCode(string cContract, string cPosition) {
            string[] aRow = Table(Path.Combine("matrix", cContract + ".txt")).Skip(1).FirstOrDefault(a => a[0] == cPosition.Substring(0, 1));
            int nColumn;
            return aRow != null && int.TryParse(cPosition.Substring(1), out nColumn) && nColumn < aRow.Length ? aRow[nColumn] : null;
        }

        static BankResponse Answer(int nError, string cMessage, params object[] aContent) {
            var oXml = new XElement("Response", new XElement("ErrorCode", nError), nError == 0 ? null : new XElement("StatusMsg", cMessage),
                nError == 0 ? null : new XElement("ErrorDescription", cMessage), aContent);
            return BankResponse.Of(oXml.ToString(SaveOptions.DisableFormatting), "text/xml; charset=ISO-8859-1").With("Connection", "close");
        }

        protected override void Serve(Stream oStream) {
            var oSsl = oStream as SslStream;
            oClientCertificate = oSsl == null ? null : oSsl.RemoteCertificate;
            base.Serve(oStream);
        }

        /// <summary>The fields of a form body, split but not decoded (Base64 passwords keep their '+').</summary>
        static Dictionary<string, string> Raw(string cBody) {
            return cBody.Split('&').Where(c => c.Contains("=")).GroupBy(c => c.Substring(0, c.IndexOf('=')))
                .ToDictionary(g => g.Key, g => g.First().Substring(g.Key.Length + 1));
        }

        static string Base64(string cText) {
            try {
                return Encoding.UTF8.GetString(Convert.FromBase64String(cText ?? string.Empty));
            } catch (FormatException) {
                return null;
            }
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            lock (oSessions) {
                Session oSession;
                oSessions.TryGetValue(FormData.Cookie(oRequest, "EBSESSION") ?? string.Empty, out oSession);
                string cPath = oRequest.Path.TrimEnd('/');
                if (cPath.EndsWith("/offlinetool", StringComparison.Ordinal)) {
                    string cBody = Latin1.GetString(oRequest.Body);
                    var oFields = Raw(cBody);
                    if (oFields.ContainsKey("codeA")) {
                        return Activate(Field(oFields, "codeA"), Field(oFields, "codeB"));
                    }
                    if (oFields.ContainsKey("contractid") || oFields.ContainsKey("CID_NUM")) {
                        return StepOne(oSession, FormData.Fields(cBody));
                    }
                    if (oFields.ContainsKey("TAN") || oFields.ContainsKey("TAN0")) {
                        return StepTwo(oSession, FormData.Fields(cBody), Base64(Field(oFields, "NewPassword")));
                    }
                    return CertificateLogin(Base64(Field(oFields, "password")), oFields.ContainsKey("new_password") ? Base64(Field(oFields, "new_password")) : null);
                }
                bool bLoggedIn = oSession != null && oSession.LoggedIn;
                if (cPath.EndsWith("/root/extras/sessionstatus", StringComparison.Ordinal)) {
                    return bLoggedIn ? Answer(0, null) : Answer(1, "Keine gültige Sitzung.");
                }
                if (!bLoggedIn) {
                    return Answer(1, "Keine gültige Sitzung. Bitte melden Sie sich an.");
                }
                if (cPath.EndsWith("/root/extras/logout", StringComparison.Ordinal)) {
                    oSessions.Remove(oSession.Id);
                    return Answer(0, null);
                }
                if (cPath.EndsWith("/root/datatransfer/dta-upload", StringComparison.Ordinal)) {
                    return Upload(oSession, FormData.Parts(oRequest.Body));
                }
                int i = cPath.IndexOf("/root/datatransfer/", StringComparison.Ordinal);
                if (i >= 0) {
                    return Download(oSession, cPath.Substring(i + "/root/datatransfer/".Length), FormData.Fields(oRequest.Query));
                }
                return Answer(99, "Unbekannte Anfrage " + cPath + ".");
            }
        }

        Session NewSession(Contract oContract) {
            var oSession = new Session { Id = Guid.NewGuid().ToString("N"), Contract = oContract };
            oSessions[oSession.Id] = oSession;
            return oSession;
        }

        /// <summary>Contract and password (the initial one while the password is empty, answered with 5): the second step is a code by SMS (mTAN) or from a position of the matrix card.</summary>
        BankResponse StepOne(Session oSession, Dictionary<string, string> oFields) {
            string cNumber = Field(oFields, "contractid") ?? (Field(oFields, "CID_NUM") + (oFields.ContainsKey("CID_CLEAR") ? "-" + Field(oFields, "CID_CLEAR") : string.Empty));
            Contract oContract;
            if (!oContracts.TryGetValue(cNumber, out oContract) || oContract.Auth == "SOFTCERT"
                || (oContract.Password.Length > 0 ? oContract.Password : oContract.Initial) != (Field(oFields, "password") ?? Field(oFields, "PWD"))) {
                return Answer(1, "Vertragsnummer oder Passwort ungültig.");
            }
            int nError = oContract.Password.Length > 0 ? 0 : 5;
            string cMessage = nError == 0 ? null : "Bitte definieren Sie ein neues Passwort.";
            if (oSession != null) {
                oSessions.Remove(oSession.Id);
            }
            oSession = NewSession(oContract);
            BankResponse oResponse;
            if (oContract.Auth == "MTAN") {
                oSession.Code = SendCode("contract " + oContract.Number);
                oResponse = Answer(nError, cMessage, new XElement("AuthType", 4));
            } else {
                var aCard = Table(Path.Combine("matrix", oContract.Number + ".txt"));
                string[] aRow = aCard.Skip(1).ElementAt(oRandom.Next(aCard.Count - 1));
                string cPosition = aRow[0] + oRandom.Next(1, aRow.Length);
                oSession.Code = MatrixCode(oContract.Number, cPosition);
                oResponse = Answer(nError, cMessage, new XElement("AuthType", 2), new XElement("ChallengeNoNew", cPosition), new XElement("ListNo", aCard[0][0]),
                    new XElement("LastLogin", DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy HH:mm:ss")));
            }
            return oResponse.With("Set-Cookie", "EBSESSION=" + oSession.Id + "; Path=/");
        }

        /// <summary>The code; while the contract's password is empty, with the new password (null or empty when none was sent).</summary>
        BankResponse StepTwo(Session oSession, Dictionary<string, string> oFields, string cNewPassword) {
            if (oSession == null || oSession.Code == null) {
                return Answer(99, "Keine Anmeldung offen.");
            }
            if ((Field(oFields, "TAN") ?? Field(oFields, "TAN0")) != oSession.Code) {
                oSessions.Remove(oSession.Id);
                return Answer(1, "Der Code ist falsch.");
            }
            if (oSession.Contract.Password.Length == 0) {
                if (string.IsNullOrEmpty(cNewPassword)) {
                    return Answer(5, "Bitte definieren Sie ein neues Passwort.");
                }
                oSession.Contract.Password = cNewPassword;
            }
            oSession.LoggedIn = true;
            return Answer(0, null);
        }

        BankResponse Activate(string cCodeA, string cCodeB) {
            Contract oContract = oContracts.Values.FirstOrDefault(c => c.Auth == "SOFTCERT" && c.CodeA == cCodeA && c.CodeB == cCodeB);
            if (oContract == null || oContract.Password.Length > 0) {
                return Answer(3, "Die Aktivierungscodes sind ungültig.");
            }
            oContract.CodeA = oContract.CodeB = null;
            return Answer(0, null);
        }

        /// <summary>The client certificate names the contract; its password, or its initial password with the new one.</summary>
        BankResponse CertificateLogin(string cPassword, string cNewPassword) {
            Contract oContract = oClientCertificate == null ? null : oContracts.Values.FirstOrDefault(c => c.Auth == "SOFTCERT" && File.Exists(Path.Combine(Folder, c.Number + ".cer"))
                && new X509Certificate2(Path.Combine(Folder, c.Number + ".cer")).Thumbprint == new X509Certificate2(oClientCertificate).Thumbprint);
            if (oContract == null) {
                return Answer(2, "Kein gültiges Zertifikat.");
            }
            if (oContract.CodeA != null) {
                return Answer(1, "Das Zertifikat ist noch nicht aktiviert.");
            }
            if (oContract.Password.Length == 0) {
                if (cPassword != oContract.Initial || string.IsNullOrEmpty(cNewPassword)) {
                    return Answer(8, "Das Initialpasswort muss geändert werden.");
                }
                oContract.Password = cNewPassword;
            } else if (cPassword != oContract.Password) {
                return Answer(9, "Falsches Benutzer-Passwort.");
            }
            Session oSession = NewSession(oContract);
            oSession.LoggedIn = true;
            return Answer(0, null, new XElement("LastLogin", DateTime.Now.AddDays(-1).ToString("dd.MM.yyyy HH:mm:ss")))
                .With("Set-Cookie", "EBSESSION=" + oSession.Id + "; Path=/");
        }

        /// <summary>Statements or ESR records of the contract's accounts: DataType new (the days after those fetched), old or all, within StartDate..EndDate.</summary>
        BankResponse Download(Session oSession, string cFunction, Dictionary<string, string> oFields) {
            string cKind = cFunction == "mt940download" ? "mt940" : cFunction == "esrdownload" ? "esr" : null;
            if (cKind == null) {
                return Answer(5000, "Keine Daten vorhanden.");
            }
            string cType = Field(oFields, cKind == "mt940" ? "MT940DataType" : "ESRDataType") ?? "new";
            DateTime dFrom = Day(Field(oFields, "StartDate"), DateTime.MinValue), dTo = Day(Field(oFields, "EndDate"), DateTime.Today);
            string cData = string.Empty;
            var oCredits = new List<Booking>();
            foreach (string cAccount in oSession.Contract.Accounts) {
                DateTime dFetched;
                oFetchedUntil.TryGetValue(cKind + "|" + cAccount, out dFetched);
                var aBookings = Bookings(cAccount).Where(b => b.Date >= dFrom && b.Date <= dTo
                    && (cType.StartsWith("all") || (cType.StartsWith("old") ? b.Date <= dFetched : b.Date > dFetched))).ToList();
                if (cKind == "esr") {
                    aBookings = aBookings.Where(b => b.IsEsrCredit).ToList();
                    oCredits.AddRange(aBookings);
                } else {
                    cData += string.Concat(aBookings.GroupBy(b => b.Date).Select(g => Mt940(cAccount, "CHF", g.Key, g.Key)));
                }
                if (aBookings.Count > 0 && aBookings.Max(b => b.Date) > dFetched) {
                    oFetchedUntil[cKind + "|" + cAccount] = aBookings.Max(b => b.Date);
                }
            }
            cData += EsrRecords(oCredits);
            return cData.Length == 0 ? Answer(5000, "Keine Daten vorhanden.") : Answer(0, null, new XElement("EXPORT_DATA", cData));
        }

        BankResponse Upload(Session oSession, List<FormPart> oParts) {
            FormPart oFile = FormData.Part(oParts, "DTAFileName", true);
            if (oFile == null) {
                return Answer(20, "Keine Datei erhalten.");
            }
            int nOrders, nWrong;
            string cReason = DtaFile.Check(oFile.Text, out nOrders, out nWrong), cName = BaseName(oFile.FileName);
            if (cReason != null) {
                return Answer(20, "Die Datei " + cName + " wurde abgewiesen: " + cReason);
            }
            string cKept = Keep(oSession.Contract.Number + "-" + cName, oFile.Content);
            return Answer(0, null, new XElement("FileID", Path.GetFileName(cKept)), new XElement("FileStatus", FormData.Part(oParts, "SignImmediate")?.Text == "1" ? 1 : 0), new XElement("DTA_PAYMENTS_COUNT", nOrders),
                new XElement("DTA_VALID_PAYMENTS_COUNT", nOrders), new XElement("DTA_INVALID_PAYMENTS_COUNT", 0), new XElement("DTA_ERROR_PAYMENTS_COUNT", 0));
        }
    }
}
