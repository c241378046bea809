// Stand-in for the e-finance server as 020's EFinance job talks to it: onl_kdl_sess.sw_login_a
// (contract, user id and password; it answers a challenge for the card reader), sw_login_b (the
// reader's answer; it answers the session and the e-bill accounts), appl/upload/file and
// appl/upload/xmlfile (multipart), onl_kdl_file.sw_file_list_get, appl/download/file,
// onl_kdl_file.sw_file_ok, the e-bill list and download (onl_kdl_erech.sw_erech_filelist_get,
// appl/download/erechnung) and onl_kdl_sess.sw_sess_exit. Answers are BEGIN_x ... END_x fields, led by
// the error number (0 when all is right).
// The seed folder holds users.txt (one line a contract: contract;user id;password;card secret;e-bill
// accounts as id=name separated by commas), bookings/<account>.csv (an account statement, MT940, of the
// booking days since its last pickup), files/<position>/ (more files to download, by the position of
// their kind in the job's file type map: 0 ESR, 1 direct debit, 2 account statements, 3 pain.002 ...;
// a file's format is the number its name starts with, e.g. 1-esr.v11 is ESR) and
// ebill/<account>/<biller>_<transaction>.xml (e-bills). A file counts as new until its download is
// confirmed. The card reader's answer is computed from the challenge and the card secret; the stand-in
// prints it, as the reader would show it. A session unused for SessionTimeout (20 minutes) has expired.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class EFinanceBank : BankServer {
        sealed class User {
            public string Contract, UserId, Password, Secret;
            public List<KeyValuePair<string, string>> EBillAccounts = new List<KeyValuePair<string, string>>();
        }

        sealed class Session {
            public User User;
            public string Challenge;
            public DateTime LastUse;
        }

        static readonly Encoding Latin9 = Encoding.GetEncoding("ISO-8859-15");
        readonly List<User> oUsers = new List<User>();
        readonly Dictionary<string, Session> oPending = new Dictionary<string, Session>();
        readonly Dictionary<string, Session> oSessions = new Dictionary<string, Session>();
        readonly HashSet<string> oPickedUp = new HashSet<string>();
        readonly Dictionary<string, DateTime> oStatements = new Dictionary<string, DateTime>();

        public EFinanceBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("users.txt")) {
                var oUser = new User { Contract = a[0], UserId = a[1], Password = a[2], Secret = a[3] };
                foreach (string cAccount in (a.Length > 4 ? a[4] : string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                    string[] b = cAccount.Split('=');
                    oUser.EBillAccounts.Add(new KeyValuePair<string, string>(b[0].Trim(), b.Length > 1 ? b[1].Trim() : b[0].Trim()));
                }
                oUsers.Add(oUser);
            }
        }

        /// <summary>What the card reader shows for a challenge: eight digits of HMAC-SHA1(card secret, challenge).</summary>
        public static string ReaderAnswer(string cSecret, string cChallenge) {
            using (var oMac = new HMACSHA1(Encoding.UTF8.GetBytes(cSecret))) {
                byte[] a = oMac.ComputeHash(Encoding.UTF8.GetBytes(cChallenge));
                return ((BitConverter.ToUInt32(a, 0) & 0x7fffffff) % 100000000).ToString("D8");
            }
        }

        /// <summary>The reader's answer to the challenge last given to the contract.</summary>
        public string LastReaderAnswer { get; private set; }

        /// <summary>A session unused for longer than this has expired.</summary>
        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(20);

        static BankResponse Answer(int nError, string cMessage, string cFields = "") {
            string cText = "BEGIN_ERROR_NUMB\r\n" + nError + "\r\nEND_ERROR_NUMB\r\n" + (nError == 0 ? string.Empty : "BEGIN_ERROR_MSG" + cMessage + "END_ERROR_MSG\r\n") + cFields;
            return BankResponse.Of(cText, "text/plain; charset=ISO-8859-15");
        }

        static string Tag(string cName, object oValue) {
            return "BEGIN_" + cName + "\r\n" + oValue + "\r\nEND_" + cName + "\r\n";
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            string cPath = oRequest.Path;
            var oFields = FormData.Fields(oRequest);
            List<FormPart> oParts = cPath.Contains("/appl/upload/") ? FormData.Parts(oRequest.Body) : null;
            if (oParts != null) {
                foreach (FormPart oPart in oParts.Where(p => p.FileName == null)) {
                    oFields[oPart.Name] = oPart.Text;
                }
            }
            lock (oSessions) {
                if (cPath.EndsWith("sw_login_a")) {
                    return LoginA(oFields);
                }
                if (cPath.EndsWith("sw_login_b")) {
                    return LoginB(oFields);
                }
                Session oSession;
                if (!oSessions.TryGetValue(Field(oFields, "p_sess_id") ?? string.Empty, out oSession) || DateTime.Now - oSession.LastUse > SessionTimeout) {
                    return Answer(10, "Die Sitzung ist ungültig oder abgelaufen.");
                }
                oSession.LastUse = DateTime.Now;
                if (cPath.EndsWith("sw_sess_exit")) {
                    oSessions.Remove(Field(oFields, "p_sess_id"));
                    return Answer(0, null);
                }
                if (oParts != null) {
                    return Upload(oFields, FormData.Part(oParts, "p_kd_file_name", true), cPath.EndsWith("/xmlfile"));
                }
                if (cPath.EndsWith("sw_file_list_get")) {
                    return FileList(oSession, oFields);
                }
                if (cPath.EndsWith("/appl/download/file")) {
                    return DownloadFile(oSession, oFields);
                }
                if (cPath.EndsWith("sw_file_ok")) {
                    return Confirm(oSession, oFields);
                }
                if (cPath.EndsWith("sw_erech_filelist_get")) {
                    return EBillList(oSession, oFields);
                }
                if (cPath.EndsWith("/appl/download/erechnung")) {
                    return EBill(oSession, oFields);
                }
            }
            return BankResponse.Of("Not found", nStatus: 404);
        }

        BankResponse LoginA(Dictionary<string, string> oFields) {
            User oUser = oUsers.FirstOrDefault(u => u.Contract == Field(oFields, "p_etn_nr") && string.Equals(u.UserId, Field(oFields, "p_userid"), StringComparison.OrdinalIgnoreCase));
            if (oUser == null || oUser.Password != Field(oFields, "p_passw")) {
                return Answer(1, "Teilnehmernummer, Benutzer-ID oder Passwort falsch.", Tag("CHALLENGE", string.Empty) + Tag("SESS_TEMP_ID", string.Empty));
            }
            var oSession = new Session { User = oUser, Challenge = new Random().Next(10000000, 100000000).ToString() };
            string cTemp = Guid.NewGuid().ToString("N");
            oPending[cTemp] = oSession;
            LastReaderAnswer = ReaderAnswer(oUser.Secret, oSession.Challenge);
            Console.WriteLine("EFinance: challenge " + oSession.Challenge + " for " + oUser.Contract + "; the card reader answers " + LastReaderAnswer);
            return Answer(0, null, Tag("CHALLENGE", oSession.Challenge) + Tag("SESS_TEMP_ID", cTemp));
        }

        BankResponse LoginB(Dictionary<string, string> oFields) {
            Session oSession;
            string cTemp = Field(oFields, "p_sess_temp_id") ?? string.Empty;
            if (!oPending.TryGetValue(cTemp, out oSession)) {
                return Answer(10, "Die Sitzung ist ungültig oder abgelaufen.", Tag("MSG", string.Empty) + Tag("SESS_ID", string.Empty) + Tag("NBR_OF_EBILL_ACCOUNTS", 0));
            }
            oPending.Remove(cTemp);
            if (Field(oFields, "p_passcode") != ReaderAnswer(oSession.User.Secret, oSession.Challenge)) {
                return Answer(2, "Der Code des Lesegeräts ist falsch.", Tag("MSG", string.Empty) + Tag("SESS_ID", string.Empty) + Tag("NBR_OF_EBILL_ACCOUNTS", 0));
            }
            string cId = Guid.NewGuid().ToString("N");
            oSession.LastUse = DateTime.Now;
            oSessions[cId] = oSession;
            var oFieldsOut = new StringBuilder(Tag("MSG", "Willkommen, Teilnehmer " + oSession.User.Contract + ".") + Tag("SESS_ID", cId));
            oFieldsOut.Append(Tag("NBR_OF_EBILL_ACCOUNTS", oSession.User.EBillAccounts.Count));
            foreach (var oAccount in oSession.User.EBillAccounts) {
                oFieldsOut.Append(Tag("EBILL_ACCOUNT_ID", oAccount.Key)).Append(Tag("EBILL_ACCOUNT_NAME", oAccount.Value));
            }
            return Answer(0, null, oFieldsOut.ToString());
        }

        /// <summary>
        /// Takes a payment file and keeps it. A pain.001/pain.008 upload (xmlfile) must be a document of
        /// its message whose NbOfTxs and CtrlSum agree with its transactions; a file upload must hold data.
        /// </summary>
        BankResponse Upload(Dictionary<string, string> oFields, FormPart oFile, bool bXml) {
            if (oFile == null || oFile.Content.Length == 0) {
                return Answer(3, "Keine Datei erhalten.");
            }
            Keep(oFile.FileName, oFile.Content);
            if (bXml) {
                string cReason = CheckPain(oFile.Content, Field(oFields, "p_file_format") == "8" ? "pain.008" : "pain.001");
                if (cReason != null) {
                    return Answer(3, "Datei abgewiesen: " + cReason);
                }
            }
            return Answer(0, null, "BEGIN_DATAFILE_ACCEPTEDEND_DATA\r\n");
        }

        static string CheckPain(byte[] aContent, string cMessage) {
            XDocument oDocument;
            try {
                oDocument = XDocument.Load(new MemoryStream(aContent));
            } catch (Exception e) {
                return "kein XML (" + e.Message + ")";
            }
            if (!oDocument.Root.Name.NamespaceName.Contains(cMessage)) {
                return "keine " + cMessage + "-Nachricht";
            }
            XNamespace n = oDocument.Root.Name.Namespace;
            var aAmounts = oDocument.Descendants(n + "InstdAmt").ToList();
            XElement oHeader = oDocument.Descendants(n + "GrpHdr").FirstOrDefault();
            decimal nSum = aAmounts.Sum(e => decimal.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture));
            if (oHeader == null || aAmounts.Count == 0) {
                return "keine Transaktionen";
            }
            if ((string)oHeader.Element(n + "NbOfTxs") != aAmounts.Count.ToString()) {
                return "NbOfTxs " + (string)oHeader.Element(n + "NbOfTxs") + " statt " + aAmounts.Count;
            }
            XElement oCtrlSum = oHeader.Element(n + "CtrlSum");
            if (oCtrlSum != null && decimal.Parse(oCtrlSum.Value, System.Globalization.CultureInfo.InvariantCulture) != nSum) {
                return "CtrlSum " + oCtrlSum.Value + " statt " + nSum.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>A file to download: its delivery number (AUNR), name, format and content.</summary>
        sealed class Delivery {
            public string Aunr, Name;
            public int Format;
            public Func<string> Content;
        }

        /// <summary>
        /// The files of the kinds whose position p_file_type marks (new ones only when p_file_status is
        /// 1): at position 2 one MT940 statement per account (format 6) of its booking days since its
        /// last pickup, at every position the seeded files of files/&lt;position&gt;/.
        /// </summary>
        List<Delivery> Deliveries(string cTypeMap) {
            var oFiles = new List<Delivery>();
            for (int i = 0; i < (cTypeMap ?? string.Empty).Length; i++) {
                if (cTypeMap[i] != '1') {
                    continue;
                }
                if (i == 2) {
                    foreach (string cAccount in Accounts()) {
                        DateTime dLast;
                        oStatements.TryGetValue(cAccount, out dLast);
                        oFiles.Add(new Delivery { Aunr = "2/" + cAccount, Name = "6-" + cAccount + ".940", Format = 6, Content = () => Mt940(cAccount, "CHF", dLast.AddDays(1), DateTime.Today) });
                    }
                }
                foreach (string cFile in Files(Path.Combine("files", i.ToString()))) {
                    int n;
                    oFiles.Add(new Delivery {
                        Aunr = i + "/" + Path.GetFileName(cFile), Name = Path.GetFileName(cFile), Format = int.TryParse(Path.GetFileName(cFile).Split('-')[0], out n) ? n : 0,
                        Content = () => File.ReadAllText(cFile, Latin9)
                    });
                }
            }
            return oFiles;
        }

        bool IsNew(Delivery oFile) {
            return oFile.Aunr.StartsWith("2/") && oFile.Format == 6 ? oFile.Content().Length > 0 : !oPickedUp.Contains(oFile.Aunr);
        }

        Delivery Find(string cAunr) {
            string[] a = (cAunr ?? string.Empty).Split('/');
            return a.Length == 2 ? Deliveries(new string('1', int.Parse("0" + a[0]) + 1)).FirstOrDefault(f => f.Aunr == cAunr) : null;
        }

        // Each file's fields are given with the name last among the BEGIN_FILE... fields, then the
        // delivery number and dates, the order in which the job reads them.
        BankResponse FileList(Session oSession, Dictionary<string, string> oFields) {
            var aFiles = Deliveries(Field(oFields, "p_file_type")).Where(f => Field(oFields, "p_file_status") != "1" || IsNew(f)).ToList();
            var oData = new StringBuilder(Tag("NBR_OF_FILES", aFiles.Count));
            foreach (Delivery oFile in aFiles) {
                oData.Append(Tag("FILE_FORMAT", oFile.Format)).Append(Tag("FILETYP", oFile.Format <= 2 ? 0 : 2)).Append(Tag("FILE_STATUS", IsNew(oFile) ? 1 : 2));
                oData.Append(Tag("FILE_NAME", oFile.Name)).Append(Tag("AUNR", oFile.Aunr));
                oData.Append(Tag("ANZ_RECORDS", oFile.Content().Split('\n').Length - 1));
                oData.Append(Tag("ERSTELLDATUM", DateTime.Today.ToString("dd.MM.yyyy"))).Append(Tag("ABHOLDATUM", string.Empty));
            }
            return Answer(0, null, "BEGIN_DATA\r\n" + oData + "END_DATA\r\n");
        }

        BankResponse DownloadFile(Session oSession, Dictionary<string, string> oFields) {
            Delivery oFile = Find(Field(oFields, "p_aunr"));
            if (oFile == null || oFile.Name != Field(oFields, "p_filename")) {
                return Answer(5, "Datei " + Field(oFields, "p_filename") + " nicht gefunden.");
            }
            // Formats 0 to 2 (ESR) are given as they are, the others after a line break.
            return Answer(0, null, "BEGIN_FILE" + (oFile.Format <= 2 ? string.Empty : "\n") + oFile.Content() + "END_FILE\r\n");
        }

        BankResponse Confirm(Session oSession, Dictionary<string, string> oFields) {
            Delivery oFile = Find(Field(oFields, "p_aunr"));
            if (oFile == null) {
                return Answer(5, "Datei " + Field(oFields, "p_filename") + " nicht gefunden.");
            }
            if (oFile.Aunr.StartsWith("2/") && oFile.Format == 6) {
                oStatements[oFile.Aunr.Substring(2)] = DateTime.Today;
            }
            oPickedUp.Add(oFile.Aunr);
            return Answer(0, null, Tag("ABHOLDATUM", DateTime.Today.ToString("dd.MM.yyyy")));
        }

        string EBillFolder(Session oSession, string cAccount) {
            if (!oSession.User.EBillAccounts.Any(a => a.Key == cAccount)) {
                return null;
            }
            return Path.Combine("ebill", cAccount);
        }

        BankResponse EBillList(Session oSession, Dictionary<string, string> oFields) {
            string cFolder = EBillFolder(oSession, Field(oFields, "p_ebill_account_id"));
            if (cFolder == null) {
                return Answer(6, "Unbekanntes E-Rechnungskonto.");
            }
            var aBills = Files(cFolder).Where(c => Field(oFields, "p_file_status") != "1" || !oPickedUp.Contains(c)).ToList();
            var oData = new StringBuilder(Tag("NBR_OF_FILES", aBills.Count));
            foreach (string cBill in aBills) {
                string[] aName = Path.GetFileNameWithoutExtension(cBill).Split('_');
                oData.Append(Tag("BILLER_ID", aName[0])).Append(Tag("TRANSACTION_ID", aName.Length > 1 ? aName[1] : aName[0]));
                oData.Append(Tag("DELIVERY_DATE", File.GetLastWriteTime(cBill).ToString("dd.MM.yyyy"))).Append(Tag("FILE_TYPE", 1));
                oData.Append(Tag("VAT_READY", 0)).Append(Tag("INFO_ONLY", 0));
            }
            return Answer(0, null, "BEGIN_DATA\r\n" + oData + "END_DATA\r\n");
        }

        BankResponse EBill(Session oSession, Dictionary<string, string> oFields) {
            string cFolder = EBillFolder(oSession, Field(oFields, "p_ebill_account_id"));
            string cBill = cFolder == null ? null : Path.Combine(Folder, cFolder, Field(oFields, "p_biller_id") + "_" + Field(oFields, "p_transaction_id") + ".xml");
            if (cBill == null || cBill.Contains("..") || !File.Exists(cBill)) {
                return Answer(5, "E-Rechnung nicht gefunden.");
            }
            oPickedUp.Add(cBill);
            return Answer(0, null, "BEGIN_DATA" + File.ReadAllText(cBill, Latin9) + "END_DATA\r\n");
        }
    }
}
