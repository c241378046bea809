// Stand-in for a Finnova bank's e-banking server as 020's Finnova jobs (standard and soft certificate
// contracts) talk to it: authen/autologin.eval (WEB_XSA_LOGIN/autologin.eval for the test bank) with
// FUNCTION=LOGON_STEPONE (the contract, with or without its password), LOGON_STEPTWO (SECURID: the
// SMS code, or the challenge signed with the contract's soft certificate), RESEND_SMS and CHANGEPW;
// ebanking/extInterface.file with FUNCTION=KTOUEBERSICHT (session check and account overview),
// MT940GET, ESRGET, CAMT053GET, CAMT054FILE and EDOCGET with their confirmations, LOGOFF, and the
// multipart uploads DTASEND, LSVSEND and SENDPAIN001 (kept under received/ unless refused). Answers are
// <STATUS>I...</STATUS> or <STATUS>E...</STATUS> with <ERR_MSG> and the data fields.
// The seed folder holds contracts.txt (contract;password;token type;accounts separated by commas
// [;initial]: an empty password is one the contract doesn't need, initial one that must be changed at
// the next login; a token type starting with O is a photo-TAN, whose challenge is a PNG that shows
// the code), <contract>.cer (the soft certificate of a KEYFILE contract, whose signature of the
// challenge is checked), bookings/<account>.csv (see BankServer.Bookings: the statements, ESR records
// and camt documents are computed from them) and edoc/<account>/ (e-documents, dated by their last
// write time). What is downloaded is served again until its download is confirmed (or WITH_OLD asks
// for it). The SMS code is made for each login and printed, as the SMS would bring it. The session is
// kept in a cookie.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class FinnovaBank : BankServer {
        sealed class Contract {
            public string Number, Password, TokenType;
            public string[] Accounts;
            public bool Initial;
            public readonly HashSet<string> Uploads = new HashSet<string>();
        }

        sealed class Session {
            public string Id, Challenge, Code, ServedBy;
            public Contract Contract;
            public bool PasswordChecked, LoggedIn;
            public int WrongCodes;
            public List<string> Served = new List<string>();
        }

        /// <summary>The downloads and the functions that confirm them.</summary>
        static readonly Dictionary<string, string> Downloads = new Dictionary<string, string> {
            { "MT940GET", "MT940CONFIRM" }, { "ESRGET", "ESRCONFIRM" }, { "CAMT053GET", "CAMT053CONFIRM" }, { "CAMT054FILE", null }, { "EDOCGET", "EDOCCONFIRM" },
        };

        readonly Dictionary<string, Contract> oContracts = new Dictionary<string, Contract>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        readonly HashSet<string> oConfirmed = new HashSet<string>();

        public FinnovaBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("contracts.txt")) {
                oContracts[a[0]] = new Contract {
                    Number = a[0], Password = a[1], TokenType = a[2],
                    Accounts = a[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray(),
                    Initial = a.Length > 4 && a[4] == "initial"
                };
            }
        }

        static BankResponse Answer(string cStatus, string cMessage, string cFields = "") {
            string cText = "<RESPONSE><STATUS>" + cStatus + "</STATUS><ERR_MSG>" + cMessage + "</ERR_MSG>" + cFields + "</RESPONSE>";
            return BankResponse.Of(cText, "text/xml; charset=ISO-8859-1");
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            lock (oSessions) {
                Session oSession;
                oSessions.TryGetValue(FormData.Cookie(oRequest, "FNSESSION") ?? string.Empty, out oSession);
                if (oRequest.Path.EndsWith("/autologin.eval", StringComparison.Ordinal)) {
                    return Login(oSession, FormData.Fields(oRequest.Query));
                }
                if (oRequest.Path != "/ebanking/extInterface.file") {
                    return BankResponse.Of("Not found", nStatus: 404);
                }
                bool bUpload = (oRequest.Header("Content-Type") ?? string.Empty).StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase);
                List<FormPart> oParts = bUpload ? FormData.Parts(oRequest.Body) : null;
                var oFields = bUpload ? oParts.Where(p => p.FileName == null).ToDictionary(p => p.Name, p => p.Text) : FormData.Fields(oRequest.Query);
                string cFunction = Field(oFields, "FUNCTION") ?? string.Empty;
                if (oSession == null || !oSession.LoggedIn) {
                    return Answer("E0100", "Keine gültige Sitzung. Bitte melden Sie sich an.");
                }
                if (cFunction == "LOGOFF") {
                    oSessions.Remove(oSession.Id);
                    return Answer("I0000", "Abgemeldet.");
                }
                if (cFunction == "KTOUEBERSICHT") {
                    return Overview(oSession, Field(oFields, "BANK"));
                }
                if (bUpload) {
                    return Upload(oSession, cFunction, oFields, FormData.Part(oParts, "FILE", true));
                }
                if (Downloads.ContainsKey(cFunction)) {
                    return Serve(oSession, cFunction, oFields);
                }
                if (Downloads.ContainsValue(cFunction)) {
                    if (oSession.Served.Count == 0 || Downloads[oSession.ServedBy] != cFunction) {
                        return Answer("E0120", "Keine Lieferung zu bestätigen.");
                    }
                    oConfirmed.UnionWith(oSession.Served);
                    oSession.Served.Clear();
                    return Answer("I0000", "Empfang bestätigt.");
                }
                return Answer("E9999", "Unbekannte Funktion '" + cFunction + "'.");
            }
        }

        BankResponse Login(Session oSession, Dictionary<string, string> oFields) {
            switch (Field(oFields, "FUNCTION")) {
                case "LOGON_STEPONE":
                    Contract oContract;
                    if (!oContracts.TryGetValue(Field(oFields, "VERTRAG") ?? string.Empty, out oContract)) {
                        return Answer("E1318", "Der Vertrag " + Field(oFields, "VERTRAG") + " ist unbekannt.");
                    }
                    if (oSession != null) {
                        oSessions.Remove(oSession.Id);
                    }
                    oSession = new Session { Id = Guid.NewGuid().ToString("N"), Contract = oContract };
                    oSessions[oSession.Id] = oSession;
                    return StepOne(oSession, Field(oFields, "PASSWORT")).With("Set-Cookie", "FNSESSION=" + oSession.Id + "; Path=/");
                case "LOGON_STEPTWO":
                    if (oSession == null || !oSession.PasswordChecked) {
                        return Answer("E0100", "Keine gültige Sitzung.");
                    }
                    return StepTwo(oSession, Field(oFields, "SECURID") ?? string.Empty);
                case "RESEND_SMS":
                    if (oSession == null || !oSession.PasswordChecked) {
                        return Answer("E0100", "Keine gültige Sitzung.");
                    }
                    oSession.Code = SendCode("contract " + oSession.Contract.Number);
                    return Answer("I0000", "Die SMS wurde erneut versendet.");
                case "CHANGEPW":
                    if (oSession == null || !oSession.Contract.Initial || !oSession.PasswordChecked) {
                        return Answer("E1319", "Das Passwort kann jetzt nicht geändert werden.");
                    }
                    string cNew = Field(oFields, "PASSWORT") ?? string.Empty;
                    if (cNew.Length < 6 || cNew == oSession.Contract.Password) {
                        return Answer("E1320", "Das neue Passwort muss mindestens 6 Zeichen lang sein und sich vom alten unterscheiden.");
                    }
                    oSession.Contract.Password = cNew;
                    oSession.Contract.Initial = false;
                    oSessions.Remove(oSession.Id);
                    return Answer("I0000", "Das Passwort wurde geändert.");
            }
            return Answer("E9999", "Unbekannte Funktion.");
        }

        /// <summary>
        /// Without a password the bank tells whether one is needed (I0001, PWD_NEEDED); with the right
        /// one (or none needed) it names the token and its challenge; an initial password must be
        /// changed first (I0001).
        /// </summary>
        BankResponse StepOne(Session oSession, string cPassword) {
            Contract oContract = oSession.Contract;
            string cToken = "<VERTRAG>" + oContract.Number + "</VERTRAG><INHABER>Vertrag " + oContract.Number + "</INHABER><TOKENTYPE>" + oContract.TokenType + "</TOKENTYPE>";
            if (cPassword == null && oContract.Password.Length > 0) {
                return Answer("I0001", "Passwort erforderlich.", "<PWD_NEEDED>1</PWD_NEEDED>" + cToken);
            }
            if (cPassword != null && cPassword != oContract.Password) {
                oSessions.Remove(oSession.Id);
                return Answer("E1062", "Vertragsnummer oder Passwort ungültig.");
            }
            oSession.PasswordChecked = true;
            if (oContract.Initial) {
                return Answer("I0001", "Das Initialpasswort muss geändert werden.");
            }
            oSession.Challenge = Guid.NewGuid().ToString("N").ToUpperInvariant();
            if (!oContract.TokenType.StartsWith("K", StringComparison.Ordinal)) {
                oSession.Code = SendCode("contract " + oContract.Number);
            }
            if (oContract.TokenType.StartsWith("O", StringComparison.Ordinal)) {
                oSession.Challenge = CodePicture(oSession.Code);
            }
            return Answer("I0000", "Bitte bestätigen Sie die Anmeldung.", "<PWD_NEEDED>0</PWD_NEEDED>" + cToken + "<CHALLENGE>" + oSession.Challenge + "</CHALLENGE>");
        }

        /// <summary>The code sent by SMS, or for a KEYFILE contract the challenge signed with its soft certificate.</summary>
        BankResponse StepTwo(Session oSession, string cSecurId) {
            if (oSession.Contract.TokenType.StartsWith("K", StringComparison.Ordinal)) {
                if (!SignatureValid(oSession.Contract.Number, oSession.Challenge, cSecurId)) {
                    oSessions.Remove(oSession.Id);
                    return Answer("E1064", "Die Signatur der Challenge ist ungültig.");
                }
            } else if (cSecurId != oSession.Code) {
                if (++oSession.WrongCodes >= 3) {
                    oSessions.Remove(oSession.Id);
                    return Answer("E1063", "Zu viele Fehlversuche. Die Anmeldung wurde abgebrochen.");
                }
                return Answer("E0012", "Streichlistencode falsch.");
            }
            oSession.LoggedIn = true;
            return Answer("I0000", "Anmeldung erfolgreich.");
        }

        /// <summary>RSA SHA-256 (PKCS#1) of the challenge's UTF-8 bytes, checked with the contract's certificate.</summary>
        bool SignatureValid(string cContract, string cChallenge, string cSignature) {
            string cCertificate = Path.Combine(Folder, cContract + ".cer");
            if (!File.Exists(cCertificate)) {
                return false;
            }
            try {
                var oKey = (RSACryptoServiceProvider)new X509Certificate2(cCertificate).PublicKey.Key;
                return oKey.VerifyData(Encoding.UTF8.GetBytes(cChallenge), "SHA256", Convert.FromBase64String(cSignature));
            } catch (FormatException) {
                return false;
            }
        }

        /// <summary>The overview: its first field is the bank's short name, six header lines, then one line an account.</summary>
        BankResponse Overview(Session oSession, string cBank) {
            var oLines = new List<string> {
                cBank + ";" + oSession.Contract.Number + ";Kontoübersicht",
                "Datum;" + DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                "Inhaber;Vertrag " + oSession.Contract.Number,
                "Währung;CHF",
                string.Empty,
                "Nr;Konto;Währung"
            };
            oLines.AddRange(oSession.Contract.Accounts.Select((c, i) => (i + 1) + ";" + c + ";CHF"));
            return Answer("I0000", string.Empty, "<FILE>" + string.Join("\n", oLines) + "</FILE>");
        }

        /// <summary>
        /// A download of the account named (all the contract's when none is) computed from its
        /// bookings: MT940 statements of the days VON_DAT..BIS_DAT after those confirmed (all of them
        /// WITH_OLD), ESR (V11) records of the credits with a 27-digit reference up to BIS_DAT, a
        /// camt.053 statement or camt.054 credit notification of the bookings up to BIS_DAT, or the
        /// next e-document of edoc/&lt;account&gt;/ dated (by its last write time) VON_DAT..BIS_DAT;
        /// what is served is confirmed by the download's confirmation.
        /// </summary>
        BankResponse Serve(Session oSession, string cFunction, Dictionary<string, string> oFields) {
            string cAccount = Field(oFields, cFunction == "MT940GET" || cFunction == "ESRGET" || cFunction == "EDOCGET" ? "KONTO" : "ACCOUNT") ?? string.Empty;
            if (cAccount.Length > 0 && !oSession.Contract.Accounts.Contains(cAccount)) {
                return Answer("E0110", "Die Kontonummer " + cAccount + " ist ungültig.");
            }
            DateTime dFrom = Day(Field(oFields, "VON_DAT"), DateTime.MinValue), dTo = Day(Field(oFields, "BIS_DAT"), DateTime.Today);
            bool bOld = Field(oFields, "WITH_OLD") == "1" || Field(oFields, "WITH_OLD") == "on";
            var oServed = new List<string>();
            var oEsr = new List<Booking>();
            string cData = string.Empty, cName = null;
            foreach (string cOne in cAccount.Length > 0 ? new[] { cAccount } : oSession.Contract.Accounts) {
                var aBookings = Bookings(cOne).Where(b => b.Date >= dFrom && b.Date <= dTo && (bOld || !oConfirmed.Contains(cFunction + "|" + Key(cOne, b)))).ToList();
                switch (cFunction) {
                    case "MT940GET":
                        foreach (var oDay in aBookings.GroupBy(b => b.Date)) {
                            cData += Mt940(cOne, "CHF", oDay.Key, oDay.Key);
                        }
                        break;
                    case "ESRGET":
                        aBookings = aBookings.Where(b => b.IsEsrCredit).ToList();
                        oEsr.AddRange(aBookings);
                        break;
                    case "CAMT053GET":
                    case "CAMT054FILE":
                        if (cFunction == "CAMT054FILE") {
                            aBookings = aBookings.Where(b => b.Amount > 0).ToList();
                        }
                        if (aBookings.Count > 0 && cData.Length == 0) {
                            cData = Camt(cFunction == "CAMT053GET", cOne, aBookings);
                        } else {
                            aBookings.Clear();
                        }
                        break;
                    case "EDOCGET":
                        string cFile = cName != null ? null : Files(Path.Combine("edoc", cOne))
                            .FirstOrDefault(c => File.GetLastWriteTime(c).Date >= dFrom && File.GetLastWriteTime(c).Date <= dTo && (bOld || !oConfirmed.Contains(cFunction + "|" + c)));
                        if (cFile != null) {
                            cName = Path.GetFileName(cFile);
                            cData = Convert.ToBase64String(File.ReadAllBytes(cFile));
                            oServed.Add(cFunction + "|" + cFile);
                        }
                        break;
                }
                oServed.AddRange(aBookings.Select(b => cFunction + "|" + Key(cOne, b)));
            }
            cData += EsrRecords(oEsr);
            if (cData.Length == 0) {
                return Answer("I1002", string.Empty, "<INFO_MSG>Keine neuen Daten vorhanden.</INFO_MSG>");
            }
            oSession.Served = oServed;
            oSession.ServedBy = cFunction;
            return Answer("I0000", string.Empty, (cName == null ? string.Empty : "<FILENAME>" + cName + "</FILENAME>") + "<FILE>" + cData.TrimEnd('\r', '\n') + "</FILE>");
        }

        static string Key(string cAccount, Booking oBooking) {
            return cAccount + "|" + oBooking.Date.ToString("yyyyMMdd") + "|" + oBooking.Amount.ToString(CultureInfo.InvariantCulture) + "|" + oBooking.Reference + "|" + oBooking.Text;
        }

        /// <summary>Keeps a DTA, LSV or pain.001 file; refuses one sent before (CHECKDUPLICATE) or one whose content is not of its kind.</summary>
        BankResponse Upload(Session oSession, string cFunction, Dictionary<string, string> oFields, FormPart oFile) {
            if (oFile == null || oFile.Content.Length == 0) {
                return Answer("E2000", "Keine Datei erhalten.");
            }
            string cHash = Convert.ToBase64String(SHA256.Create().ComputeHash(oFile.Content));
            if (Field(oFields, "CHECKDUPLICATE") == "1" && oSession.Contract.Uploads.Contains(cHash)) {
                return Answer("E2001", "Die Datei " + oFile.FileName + " wurde bereits übermittelt.");
            }
            string cReason;
            int nOrders = 0, nWrong;
            switch (cFunction) {
                case "DTASEND":
                    cReason = DtaFile.Check(oFile.Text, out nOrders, out nWrong);
                    break;
                case "LSVSEND":
                    nOrders = oFile.Text.Split('\n').Count(c => c.StartsWith("875", StringComparison.Ordinal));
                    cReason = nOrders == 0 ? "Keine LSV-Belastungen." : null;
                    break;
                case "SENDPAIN001":
                    cReason = Pain001File.Check(oFile.Text, out nOrders);
                    break;
                default:
                    return Answer("E9999", "Unbekannte Funktion '" + cFunction + "'.");
            }
            if (cReason != null) {
                return Answer("E2002", "Die Datei " + oFile.FileName + " wurde abgewiesen: " + cReason);
            }
            oSession.Contract.Uploads.Add(cHash);
            string cName = BaseName(oFile.FileName);
            Keep(oSession.Contract.Number + "-" + cName, oFile.Content);
            return Answer("I0000", "Die Datei " + cName + " wurde übernommen (" + nOrders + " Aufträge).");
        }
    }
}
