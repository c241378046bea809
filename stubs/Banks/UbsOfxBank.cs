// Stand-in for the UBS OFX server (OFX 2.1.1 as plain XML over HTTPS) that 020's UbsOfx job
// (Jobs/UbsOfx/Version211) talks to at the URL of isclnt.config.txt ([<bank id>] OverwriteParameters=Y,
// URL=https://localhost:PORT/ofx/2_1_1/).
// - Login with the offline card reader: three form posts. The first opens a session and answers the
//   AuthGetContractNrDialog pseudo dialog; the second takes the contract number (isiwebuserid) and
//   answers the AuthSignDialog with a challenge in three parts; the third takes the reader's response
//   (response1 to response4) and, when it is right, redirects to .../empty.html. A wrong response or an
//   unknown contract is answered with the dialog's errorcode element. The card reader is a device: the
//   stand-in computes its response (ReaderResponse, from the contract's card secret) and prints it.
// - OFX requests (application/x-ofx) of a signed-on contract (SONRQ USERID): the account list
//   (ACCTINFOTRNRQ), statements (STMTTRNRQ) computed from the account's bookings between DTSTART and
//   DTEND, the ESR file list and download (UBS.BESR*), DTA and pain.001 uploads (UBS.DTAULTRNRQ,
//   UBS.PAINULTRNRQ: kept under received/, their payments counted, as unsigned for a contract that
//   signs jointly) and LOGOUT. A request of a contract that has not signed on gets SONRS code 15500.
// Seed folder: contracts.txt (contract;card secret[;joint]), accounts.txt (contract;account id;bank
// id;IBAN;currency;description;holder), bookings/<account id>.csv, esr/<account id>/*.v11.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class UbsOfxBank : BankServer {
        sealed class Login {
            public string Contract;
            public string Challenge;
        }

        readonly object oLock = new object();
        readonly Dictionary<string, Login> oLogins = new Dictionary<string, Login>();
        readonly HashSet<string> oSignedOn = new HashSet<string>();
        readonly HashSet<string> oReadEsr = new HashSet<string>();
        readonly Random oRandom = new Random();

        public UbsOfxBank(string cFolder) : base(cFolder) {
        }

        /// <summary>What the offline card reader of a contract shows for a challenge (its digits
        /// without spaces): eight digits computed from the card secret.</summary>
        public string ReaderResponse(string cContract, string cChallenge) {
            var aCard = Table("contracts.txt").FirstOrDefault(a => a[0] == cContract);
            if (aCard == null) {
                return null;
            }
            using (var oHmac = new HMACSHA256(Encoding.UTF8.GetBytes(aCard[1]))) {
                byte[] aHash = oHmac.ComputeHash(Encoding.ASCII.GetBytes(cChallenge));
                return (BitConverter.ToUInt32(aHash, 0) % 100000000).ToString("00000000");
            }
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            if (oRequest.Method != "POST") {
                return BankResponse.Of("Not found", nStatus: 404);
            }
            if ((oRequest.Header("Content-Type") ?? string.Empty).StartsWith("application/x-ofx", StringComparison.OrdinalIgnoreCase)) {
                return Ofx(XDocument.Parse(oRequest.Text).Root);
            }
            string cBase = "https://" + oRequest.Header("Host");
            if (oRequest.Path.EndsWith("/empty.html")) {
                return BankResponse.Of(string.Empty, "text/html");
            }
            var oFields = FormData.Fields(oRequest.Text);
            string cSession;
            Login oLogin = null;
            lock (oLock) {
                if (oFields.TryGetValue("session", out cSession)) {
                    oLogins.TryGetValue(cSession, out oLogin);
                }
                if (oLogin == null) {
                    cSession = Guid.NewGuid().ToString("N");
                    oLogin = new Login();
                    oLogins[cSession] = oLogin;
                    return Dialog("AuthGetContractNrDialog", cBase + "/ofx/login/contract", cSession, "<GuiElem name=\"isiwebuserid\" value=\"\"/>");
                }
            }
            if (oRequest.Path.EndsWith("/login/contract")) {
                string cContract = Field(oFields, "isiwebuserid");
                if (!Table("contracts.txt").Any(a => a[0] == cContract)) {
                    return Dialog("AuthGetContractNrDialog", cBase + "/ofx/login/contract", cSession,
                        "<GuiElem name=\"isiwebuserid\" value=\"\"/><GuiElem name=\"errorcode\" label=\"Unbekannte Vertragsnummer.\" value=\"1001\"/>");
                }
                oLogin.Contract = cContract;
                return SignDialog(cBase, cSession, oLogin, null);
            }
            if (oRequest.Path.EndsWith("/login/sign") && oLogin.Challenge != null) {
                string cResponse = string.Concat(new[] { "response1", "response2", "response3", "response4" }.Select(c => Field(oFields, c)));
                if (cResponse != ReaderResponse(oLogin.Contract, oLogin.Challenge)) {
                    return SignDialog(cBase, cSession, oLogin, "<GuiElem name=\"errorcode\" label=\"Die Antwort des Lesegeraets ist falsch.\" value=\"1002\"/>");
                }
                lock (oLock) {
                    oLogins.Remove(cSession);
                    oSignedOn.Add(oLogin.Contract);
                }
                return BankResponse.Of(string.Empty, "text/html", 302).With("Location", cBase + "/ofx/login/empty.html");
            }
            return BankResponse.Of("Not found", nStatus: 404);
        }

        static BankResponse Dialog(string cName, string cTarget, string cSession, string cElements) {
            return BankResponse.Of("<PseudoDialog name=\"" + cName + "\" target=\"" + cTarget + "\"><GuiElem name=\"session\" value=\"" + cSession + "\"/>"
                                   + cElements + "</PseudoDialog>", "text/html; charset=utf-8");
        }

        BankResponse SignDialog(string cBase, string cSession, Login oLogin, string cError) {
            string[] aParts = Enumerable.Range(0, 3).Select(i => oRandom.Next(10000).ToString("0000")).ToArray();
            oLogin.Challenge = string.Concat(aParts);
            Console.WriteLine("UBS OFX card reader of contract " + oLogin.Contract + ": challenge " + string.Join(" ", aParts) + " -> response " + ReaderResponse(oLogin.Contract, oLogin.Challenge));
            var oElements = new StringBuilder();
            for (int i = 0; i < 3; i++) {
                oElements.Append("<GuiElem name=\"challenge" + (i + 1) + "\" value=\"" + aParts[i] + "\"/>");
            }
            for (int i = 1; i <= 4; i++) {
                oElements.Append("<GuiElem name=\"response" + i + "\" value=\"\"/>");
            }
            return Dialog("AuthSignDialog", cBase + "/ofx/login/sign", cSession, oElements + cError);
        }

        static XElement Status(int nCode, string cMessage) {
            return new XElement("STATUS", new XElement("CODE", nCode), new XElement("SEVERITY", nCode == 0 ? "INFO" : "ERROR"), new XElement("MESSAGE", cMessage));
        }

        static string Date(DateTime d) {
            return d.ToString("yyyyMMdd");
        }

        static string Amount(decimal n) {
            return n.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Answers an OFX request: the sign-on status and one response set per request set.</summary>
        BankResponse Ofx(XElement oRequest) {
            var oSonrq = oRequest.Element("SIGNONMSGSRQV1").Element("SONRQ");
            string cContract = (string)oSonrq.Element("USERID");
            bool bSignedOn;
            lock (oLock) {
                bSignedOn = oSignedOn.Contains(cContract);
                if (bSignedOn && (string)oSonrq.Element("LOGOUT") == "Y") {
                    oSignedOn.Remove(cContract);
                }
            }
            var oResponse = new XElement("OFX", new XElement("SIGNONMSGSRSV1", new XElement("SONRS",
                bSignedOn ? Status(0, "OK") : Status(15500, "Signon invalid: contract " + cContract + " is not signed on."),
                new XElement("DTSERVER", DateTime.Now.ToString("yyyyMMddHHmmss")), new XElement("LANGUAGE", (string)oSonrq.Element("LANGUAGE")))));
            foreach (var oSet in oRequest.Elements().Skip(1)) {
                var oAnswer = new XElement(oSet.Name.LocalName.Replace("RQV1", "RSV1"));
                oResponse.Add(oAnswer);
                if (bSignedOn) {
                    foreach (var oTransaction in oSet.Elements()) {
                        oAnswer.Add(Transaction(cContract, oTransaction));
                    }
                }
            }
            // The answer carries only the XML declaration before the OFX element, whereas an OFX
            // 2.1.1 server also sends the OFX processing instruction (OFXHEADER, VERSION,
            // SECURITY, OLDFILEUID, NEWFILEUID) between them.
            var oAnswerText = new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + oResponse;
            return BankResponse.Of(oAnswerText, "application/x-ofx");
        }

        XElement Transaction(string cContract, XElement oTransaction) {
            string cName = oTransaction.Name.LocalName;
            var oResponse = new XElement(cName.Replace("TRNRQ", "TRNRS"), new XElement("TRNUID", (string)oTransaction.Element("TRNUID")));
            var aAccounts = Table("accounts.txt").Where(a => a[0] == cContract).ToList();
            bool bJoint = Table("contracts.txt").Any(a => a[0] == cContract && a.Length > 2 && a[2] == "joint");
            switch (cName) {
                case "ACCTINFOTRNRQ":
                    oResponse.Add(Status(0, "OK"), new XElement("ACCTINFORS", new XElement("DTACCTUP", DateTime.Now.ToString("yyyyMMddHHmmss")),
                        aAccounts.Select(a => new XElement("ACCTINFO", new XElement("DESC", a[5]), new XElement("UBS.IBAN", a[3]), new XElement("UBS.LABEL", a[5]),
                            new XElement("UBS.HOLDER", a.Length > 6 ? a[6] : string.Empty), new XElement("UBS.CURRENCY", a[4]),
                            new XElement("BANKACCTINFO", Account(a), new XElement("UBS.BANKACCTINFO",
                                new XElement("BALAMT", Amount(Balance(a[1], DateTime.Today))), new XElement("DTASOF", Date(DateTime.Today))))))));
                    break;
                case "STMTTRNRQ":
                    oResponse.Add(Statement(aAccounts, oTransaction.Element("STMTRQ")));
                    break;
                case "UBS.BESRLISTTRNRQ":
                    oResponse.Add(EsrList(aAccounts, oTransaction.Element("UBS.BESRLISTRQ")));
                    break;
                case "UBS.BESRDLTRNRQ":
                    oResponse.Add(EsrFile(aAccounts, (string)oTransaction.Element("UBS.BESRDLRQ").Element("UBS.BESRID")));
                    break;
                case "UBS.DTAULTRNRQ":
                    var oDta = oTransaction.Element("UBS.DTAULRQ");
                    string cDtaName = (string)oDta.Element("UBS.DTAFILENAME");
                    byte[] aDta = Convert.FromBase64String(((string)oDta.Element("UBS.DTA")).Replace("&lt;", "<").Replace("&gt;", ">"));
                    Keep(cDtaName + ".dta", aDta);
                    int nRecords, nWrong;
                    DtaFile.Check(Latin1.GetString(aDta), out nRecords, out nWrong);
                    oResponse.Add(nRecords == 0 ? Status(2000, "The file " + cDtaName + " holds no DTA payment.") : Status(0, "OK"),
                        new XElement("UBS.DTAULRS", new XElement("UBS.DTAINFO", new XElement("UBS.DTAFILENAME", cDtaName), new XElement("DTPOSTED", Date(DateTime.Today)),
                            new XElement("UBS.NINSTS_OK", bJoint ? 0 : nRecords), new XElement("UBS.NINSTS_UNAPPROVED", 0), new XElement("UBS.NINSTS_UNSIGNED", bJoint ? nRecords : 0),
                            new XElement("UBS.NINSTS_CHANGED", 0), new XElement("UBS.NINSTS_BAD", 0))));
                    break;
                case "UBS.PAINULTRNRQ":
                    var oPain = oTransaction.Element("UBS.PAINULRQ");
                    string cPainName = (string)oPain.Element("UBS.PAINFILENAME");
                    int nOk = 0, nBad = 0;
                    using (var oZip = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)oPain.Element("UBS.PAIN001"))))) {
                        foreach (var oEntry in oZip.Entries) {
                            var oContent = new MemoryStream();
                            using (var oStream = oEntry.Open()) {
                                oStream.CopyTo(oContent);
                            }
                            Keep(cPainName ?? oEntry.Name, oContent.ToArray());
                            try {
                                nOk += XDocument.Load(new MemoryStream(oContent.ToArray())).Descendants().Count(e => e.Name.LocalName == "CdtTrfTxInf");
                            } catch (System.Xml.XmlException) {
                                nBad++;
                            }
                        }
                    }
                    oResponse.Add(new XElement("Status", new XElement("CODE", 0), new XElement("SEVERITY", "INFO"), new XElement("MESSAGE", "pain.001 " + cPainName + " received")),
                        new XElement("UBS.PAINULRS", new XElement("UBS.PAININFO", new XElement("UBS.PAINFILENAME", cPainName), new XElement("DTPOSTED", Date(DateTime.Today)),
                            new XElement("UBS.NINSTS_OK", bJoint ? 0 : nOk), new XElement("UBS.NINSTS_UNAPPROVED", 0), new XElement("UBS.NINSTS_UNSIGNED", bJoint ? nOk : 0),
                            new XElement("UBS.NINSTS_BAD_GEOC", 0), new XElement("UBS.NINSTS_BAD_LIMIT", 0), new XElement("UBS.NINSTS_CHANGED", 0), new XElement("UBS.NINSTS_BAD", nBad))));
                    break;
                default:
                    oResponse.Add(Status(2000, "Unknown request " + cName));
                    break;
            }
            return oResponse;
        }

        static XElement Account(string[] aAccount) {
            return new XElement("BANKACCTFROM", new XElement("BANKID", aAccount[2]), new XElement("ACCTID", aAccount[1]), new XElement("ACCTTYPE", "CHECKING"));
        }

        IEnumerable<XElement> Statement(List<string[]> aAccounts, XElement oRequest) {
            string cAccount = (string)oRequest.Element("BANKACCTFROM").Element("ACCTID");
            var aAccount = aAccounts.FirstOrDefault(a => a[1] == cAccount);
            DateTime dFrom, dTo;
            if (aAccount == null) {
                return new[] { Status(13, "Account " + cAccount + " not found.") };
            }
            if (!DateTime.TryParseExact((string)oRequest.Element("INCTRAN").Element("DTSTART"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dFrom)
                || !DateTime.TryParseExact((string)oRequest.Element("INCTRAN").Element("DTEND"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dTo)) {
                return new[] { Status(5, "Invalid date format, must be YYYYMMDD.") };
            }
            if (dFrom > dTo) {
                return new[] { Status(8, "Invalid dtstart value (dtstart is later than dtend).") };
            }
            return new[] { Status(0, "OK"), new XElement("STMTRS", new XElement("CURDEF", aAccount[4]), Account(aAccount),
                new XElement("BANKTRANLIST", new XElement("DTSTART", Date(dFrom)), new XElement("DTEND", Date(dTo)),
                    Bookings(cAccount).Where(b => b.Date >= dFrom && b.Date <= dTo).Select(b => new XElement("STMTTRN",
                        new XElement("TRNTYPE", b.Amount < 0 ? "DEBIT" : "CREDIT"), new XElement("DTPOSTED", Date(b.Date)), new XElement("DTUSER", Date(b.Date)),
                        new XElement("TRNAMT", Amount(b.Amount)), new XElement("MEMO", b.Text),
                        new XElement("UBS.MEMOLIST", new XElement("UBS.MEMOITEM", new XElement("UBS.MEMO", b.Reference)))))),
                new XElement("LEDGERBAL", new XElement("BALAMT", Amount(Balance(cAccount, dTo))), new XElement("DTASOF", Date(dTo)))) };
        }

        IEnumerable<XElement> EsrList(List<string[]> aAccounts, XElement oRequest) {
            string cAccount = (string)oRequest.Element("BANKACCTFROM").Element("ACCTID");
            var aAccount = aAccounts.FirstOrDefault(a => a[1] == cAccount);
            if (aAccount == null) {
                return new[] { Status(13, "Account " + cAccount + " not found.") };
            }
            bool bUnread = (string)oRequest.Element("UBS.INCLUDEUNREAD") != "N", bRead = (string)oRequest.Element("UBS.INCLUDEREAD") == "Y";
            var oList = new XElement("UBS.BESRLISTRS", Account(aAccount));
            foreach (string cFile in Files(Path.Combine("esr", cAccount))) {
                string cId = cAccount + ":" + Path.GetFileName(cFile);
                bool bIsRead;
                lock (oLock) {
                    bIsRead = oReadEsr.Contains(cId);
                }
                if (bIsRead ? !bRead : !bUnread) {
                    continue;
                }
                // Type 3 ESR credit records: amount in centimes at 40-49, credit date (yyMMdd) at 72-77.
                var aRecords = File.ReadAllLines(cFile).Where(c => c.Length >= 77 && !c.StartsWith("99")).ToList();
                var aDates = aRecords.Select(c => DateTime.ParseExact(c.Substring(71, 6), "yyMMdd", CultureInfo.InvariantCulture)).DefaultIfEmpty(File.GetLastWriteTime(cFile).Date).ToList();
                oList.Add(new XElement("UBS.BESRINFO", new XElement("UBS.BESRID", cId), new XElement("UBS.FILENAME", Path.GetFileName(cFile)),
                    new XElement("DTSTART", Date(aDates.Min())), new XElement("DTEND", Date(aDates.Max())), new XElement("UBS.NINSTS", aRecords.Count),
                    new XElement("TOTALAMT", Amount(aRecords.Sum(c => decimal.Parse(c.Substring(39, 10), CultureInfo.InvariantCulture)) / 100)), new XElement("CURDEF", aAccount[4])));
            }
            return new[] { Status(0, "OK"), oList };
        }

        IEnumerable<XElement> EsrFile(List<string[]> aAccounts, string cId) {
            string cFile = aAccounts.SelectMany(a => Files(Path.Combine("esr", a[1])).Where(c => a[1] + ":" + Path.GetFileName(c) == cId)).FirstOrDefault();
            if (cFile == null) {
                return new[] { Status(10500, "ESR file " + cId + " not found.") };
            }
            lock (oLock) {
                oReadEsr.Add(cId);
            }
            return new[] { Status(0, "OK"), new XElement("UBS.BESRDLRS", new XElement("UBS.BESRID", cId), new XElement("UBS.BESR", Convert.ToBase64String(File.ReadAllBytes(cFile)))) };
        }
    }
}
