// Stand-in for the ALSARIA bank gateway (auto_fct.eval) as 020's Alsaria job talks to it: form posts
// whose FUNCTION is LOGON (contract, password and the next code of the contract's strike-off list),
// KTOUEBERSICHT (the accounts), KTOAUSZUG (an account's bookings between two dates, as the text report
// the job turns into MT940), ESRGET (the ESR records not yet given, under an alias the job gives),
// ESRGETFILE (those given before under the alias; E1006 for an alias never asked for) and DTASEND
// (multipart, a DTA file). Each answer carries <STATUS> (I0000 when all is right, Ennnn else),
// <ERR_MSG>, <INFO_MSG>, <SID> and the data in <FILE>.
// The seed folder holds contracts.txt (one line a contract: contract;password;the list's codes
// separated by blanks, used in order), bookings/<account>.csv (the accounts and their bookings) and
// esr/ (ESR files, each delivered once). The smart card login needs a card reader: the job reports that no card is present, so it
// never reaches this stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Banks.StandIn {
    public sealed class AlsariaBank : BankServer {
        sealed class Contract {
            public string Number, Password;
            public string[] Codes;
            public int NextCode;
            public HashSet<string> Delivered = new HashSet<string>();
            public Dictionary<string, string> Aliases = new Dictionary<string, string>();
        }

        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        readonly Dictionary<string, Contract> oContracts = new Dictionary<string, Contract>();
        readonly Dictionary<string, Contract> oSessions = new Dictionary<string, Contract>();

        public AlsariaBank(string cFolder) : base(cFolder) {
            foreach (string[] a in Table("contracts.txt")) {
                oContracts[a[0]] = new Contract { Number = a[0], Password = a[1], Codes = a[2].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) };
            }
        }

        /// <summary>The contract's next unused code of its strike-off list.</summary>
        public string NextListCode(string cContract) {
            Contract oContract = oContracts[cContract];
            return oContract.Codes[oContract.NextCode % oContract.Codes.Length];
        }

        static BankResponse Answer(string cStatus, string cSid, string cError = null, string cFile = null, string cInfo = null) {
            var oText = new StringBuilder("<HTML><BODY>\r\n<STATUS>" + cStatus + "</STATUS>\r\n");
            if (cError != null) {
                oText.Append("<ERR_MSG>").Append(cError).Append("</ERR_MSG>\r\n");
            }
            if (cInfo != null) {
                oText.Append("<INFO_MSG>").Append(cInfo).Append("</INFO_MSG>\r\n");
            }
            oText.Append("<SID>").Append(cSid).Append("</SID>\r\n");
            if (cFile != null) {
                oText.Append("<FILE>").Append(cFile).Append("</FILE>\r\n");
            }
            oText.Append("</BODY></HTML>\r\n");
            return BankResponse.Of(oText.ToString(), "text/html; charset=ISO-8859-1");
        }

        protected override BankResponse Handle(BankRequest oRequest) {
            if (!oRequest.Path.EndsWith("/auto_fct.eval")) {
                return BankResponse.Of("Not found", nStatus: 404);
            }
            List<FormPart> oParts = (oRequest.Header("Content-Type") ?? string.Empty).StartsWith("multipart/") ? FormData.Parts(oRequest.Body) : null;
            var oFields = oParts == null ? FormData.Fields(oRequest) : oParts.Where(p => p.FileName == null).ToDictionary(p => p.Name, p => p.Text);
            lock (oSessions) {
                if (Field(oFields, "FUNCTION") == "LOGON") {
                    return Logon(oFields);
                }
                Contract oContract;
                string cSid = Field(oFields, "VTX_SID") ?? string.Empty;
                if (!oSessions.TryGetValue(cSid, out oContract)) {
                    return Answer("E0900", string.Empty, "Sitzung ungültig oder abgelaufen.");
                }
                switch (Field(oFields, "FUNCTION")) {
                    case "KTOUEBERSICHT":
                        return Answer("I0000", cSid, null, Overview());
                    case "KTOAUSZUG":
                        return Statement(cSid, oFields);
                    case "ESRGETFILE":
                    case "ESRGET":
                        return Esr(oContract, cSid, Field(oFields, "ALIAS"), Field(oFields, "FUNCTION") == "ESRGETFILE");
                    case "DTASEND":
                        return DtaSend(oContract, cSid, oParts == null ? null : FormData.Part(oParts, "FILE", true));
                }
            }
            return Answer("E0999", Field(oFields, "VTX_SID"), "Unbekannte Funktion.");
        }

        BankResponse Logon(Dictionary<string, string> oFields) {
            Contract oContract;
            if (!oContracts.TryGetValue(Field(oFields, "VERTRAG") ?? string.Empty, out oContract) || oContract.Password != Field(oFields, "PASSWORT")) {
                return Answer("E0101", string.Empty, "Vertrag oder Passwort falsch.");
            }
            if (Field(oFields, "SECURID") != NextListCode(oContract.Number)) {
                return Answer("E0102", string.Empty, "Der Code der Streichliste ist falsch.");
            }
            // Each code is struck off once used.
            oContract.NextCode++;
            string cSid = Guid.NewGuid().ToString("N");
            oSessions[cSid] = oContract;
            return Answer("I0000", cSid, null, null, "Angemeldet, Vertrag " + oContract.Number + ".");
        }

        /// <summary>The account overview: a header with "Kontonummer", then one account a line, the number in its first 25 columns.</summary>
        string Overview() {
            var oText = new StringBuilder("Kontoübersicht\r\nKontonummer              Saldo\r\n");
            foreach (string cAccount in Accounts()) {
                oText.Append(cAccount.PadRight(25)).Append(Balance(cAccount, DateTime.Today).ToString("0.00", Invariant)).Append("\r\n");
            }
            return oText.ToString();
        }

        /// <summary>
        /// An account's bookings from VON_DAT to BIS_DAT (dd.MM.yy), newest first, in the report's
        /// columns: date 1-8, text 11-45, amount 46-56, sign 57 (- for a debit), value date 63-70; the
        /// balance is the one at the end of BIS_DAT.
        /// </summary>
        BankResponse Statement(string cSid, Dictionary<string, string> oFields) {
            string cAccount = (Field(oFields, "KONTO") ?? string.Empty).Trim();
            DateTime dFrom, dTo;
            if (!Accounts().Contains(cAccount)) {
                return Answer("E0201", cSid, "Konto " + cAccount + " unbekannt.");
            }
            if (!DateTime.TryParseExact(Field(oFields, "VON_DAT"), "dd.MM.yy", Invariant, DateTimeStyles.None, out dFrom)
                || !DateTime.TryParseExact(Field(oFields, "BIS_DAT"), "dd.MM.yy", Invariant, DateTimeStyles.None, out dTo)) {
                return Answer("E0202", cSid, "Ungültiges Datum.");
            }
            decimal nBalance = Balance(cAccount, dTo);
            var oText = new StringBuilder("Kontoauszug\r\nKonto-Nummer " + cAccount + "\r\nSaldo: " + nBalance.ToString("0.00", Invariant) + "\r\n\r\n");
            oText.Append("Datum     Text                               Betrag      Valuta\r\n");
            oText.Append(new string('-', 70)).Append("\r\n");
            foreach (var oBooking in Bookings(cAccount).Where(b => b.Date >= dFrom && b.Date <= dTo).OrderByDescending(b => b.Date)) {
                string cText = oBooking.Text.Length > 35 ? oBooking.Text.Substring(0, 35) : oBooking.Text;
                oText.Append(oBooking.Date.ToString("dd.MM.yy", Invariant)).Append("  ").Append(cText.PadRight(35))
                    .Append(Math.Abs(oBooking.Amount).ToString("0.00", Invariant).PadLeft(11)).Append(oBooking.Amount < 0 ? '-' : ' ')
                    .Append("     ").Append(oBooking.Date.ToString("dd.MM.yy", Invariant)).Append("\r\n");
            }
            return Answer("I0000", cSid, null, oText.ToString());
        }

        /// <summary>The ESR records given under the alias before, or else (ESRGET) the records not yet given, now under the alias.</summary>
        BankResponse Esr(Contract oContract, string cSid, string cAlias, bool bAgain) {
            if (string.IsNullOrEmpty(cAlias)) {
                return Answer("E0301", cSid, "Alias fehlt.");
            }
            string cRecords;
            if (!oContract.Aliases.TryGetValue(cAlias, out cRecords)) {
                if (bAgain) {
                    return Answer("E1006", cSid, "Keine Datei unter dem Alias " + cAlias + ".");
                }
                var oRecords = new StringBuilder();
                foreach (string cFile in Files("esr")) {
                    if (oContract.Delivered.Add(Path.GetFileName(cFile))) {
                        oRecords.Append(File.ReadAllText(cFile, Latin1).TrimEnd('\r', '\n')).Append("\r\n");
                    }
                }
                cRecords = oRecords.ToString();
                oContract.Aliases[cAlias] = cRecords;
            }
            return Answer("I0000", cSid, null, cRecords);
        }

        /// <summary>Takes a DTA file, keeps it and answers what DtaFile finds, with an acknowledgement in FILE.</summary>
        BankResponse DtaSend(Contract oContract, string cSid, FormPart oFile) {
            if (oFile == null) {
                return Answer("E0401", cSid, "Keine Datei erhalten.");
            }
            Keep(oFile.FileName, oFile.Content);
            int nOrders, nWrong;
            string cReason = DtaFile.Check(oFile.Text, out nOrders, out nWrong);
            if (cReason != null) {
                return Answer("E0402", cSid, "Datei " + oFile.FileName + " abgewiesen: " + cReason);
            }
            return Answer("I0000", cSid, null, "Datei " + oFile.FileName + " (Vertrag " + oContract.Number + ") angenommen: " + nOrders + " Aufträge, " + nWrong + " fehlerhafte Segmente.\r\n");
        }
    }
}
