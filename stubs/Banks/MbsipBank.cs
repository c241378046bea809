// Stand-in for an MBS-IP server (the line protocol over TLS of 018's MbsipClientEngine) that 020's
// MBSIP job reaches at its contract's host and port. It sends its announcement, then answers each
// command line with +OK, -ERR <code> <text> or 150 before a file transfer:
// - the login: ELCONNECT, ELCHECKSAMEPORT, ELCHECKCOMPRESS (+OK <limit>: files from that size on are
//   gzip-compressed), ELPCPAKET, ELPCVERSION, ELADDITIONAL_INFO, then ELRZKENNUNG <data center>,
//   ELKOMMBER <user> and ELKOMMPW <password>, checked against users.txt (an unknown user and a wrong
//   password get -ERR), GETDATETIME, ELDISCONNECT;
// - ELNEWFILE_SAMEPORT <size>: 150 <session>S<number>, then the file in transport format (0xEA escaped
//   as 0x5C 0xEA, ended by 0xEA 0xEA), kept under received/; ELCHECK_SENDFILE <size> checks its size and
//   answers the file's name, and the server prepares the answer to it under the same name with R at
//   index 8: for a pain.001 the pain.002 status report computed from it (accepted, or rejected when it
//   does not parse);
// - ELGETFILE_SAMEPORT <name>: 150 <size>, the file in transport format, +OK (-ERR 84 for an unknown
//   name); ELCHECK_RECVFILE <size>.
// Seed folder: users.txt (data center;user;password).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    public sealed class MbsipBank : BankServer {
        const int CompressLimit = 65536;

        readonly object oLock = new object();
        readonly Dictionary<string, byte[]> oFiles = new Dictionary<string, byte[]>();
        int nSessions;

        public MbsipBank(string cFolder) : base(cFolder) {
        }

        static void Write(Stream oStream, string cLine) {
            byte[] aLine = Encoding.UTF8.GetBytes(cLine + "\r\n");
            oStream.Write(aLine, 0, aLine.Length);
            oStream.Flush();
        }

        protected override void Serve(Stream oStream) {
            string cSession;
            lock (oLock) {
                cSession = "MB" + (++nSessions).ToString("000000");
            }
            string cDataCenter = null, cUser = null, cLastFile = null;
            bool bLoggedIn = false;
            int nFiles = 0;
            Write(oStream, "+OK MBS-IP stand-in ready " + cSession);
            string cLine;
            while ((cLine = ReadLine(oStream)) != null) {
                int i = cLine.IndexOf(' ');
                string cCommand = i < 0 ? cLine : cLine.Substring(0, i), cArgument = i < 0 ? string.Empty : cLine.Substring(i + 1).Trim();
                switch (cCommand) {
                    case "ELCONNECT":
                    case "ELCHECKSAMEPORT":
                    case "ELPCPAKET":
                    case "ELPCVERSION":
                    case "ELADDITIONAL_INFO":
                    case "ELCHECK_RECVFILE":
                        Write(oStream, "+OK");
                        break;
                    case "ELCHECKCOMPRESS":
                        Write(oStream, "+OK " + CompressLimit);
                        break;
                    case "ELRZKENNUNG":
                        cDataCenter = cArgument;
                        Write(oStream, "+OK");
                        break;
                    case "ELKOMMBER":
                        cUser = cArgument;
                        Write(oStream, Table("users.txt").Any(a => a[0] == cDataCenter && a[1] == cUser) ? "+OK" : "-ERR 0302 Unknown user " + cUser + " at " + cDataCenter);
                        break;
                    case "ELKOMMPW":
                        bLoggedIn = Table("users.txt").Any(a => a[0] == cDataCenter && a[1] == cUser && a[2] == cArgument);
                        Write(oStream, bLoggedIn ? "+OK" : "-ERR 0301 Wrong password for " + cUser);
                        break;
                    case "GETDATETIME":
                        Write(oStream, bLoggedIn ? "+OK " + DateTime.Now.ToString("yyyyMMddHHmmss") : "-ERR 0310 Not logged in");
                        break;
                    case "ELNEWFILE_SAMEPORT":
                        int nSize;
                        if (!bLoggedIn || !int.TryParse(cArgument, out nSize)) {
                            Write(oStream, bLoggedIn ? "-ERR 80 Bad size" : "-ERR 0310 Not logged in");
                            break;
                        }
                        cLastFile = cSession + "S" + (++nFiles).ToString("00000");
                        Write(oStream, "150 " + cLastFile);
                        byte[] aData = ReadTransport(oStream);
                        if (nSize >= CompressLimit) {
                            var oPlain = new MemoryStream();
                            using (var oZip = new GZipStream(new MemoryStream(aData), CompressionMode.Decompress)) {
                                oZip.CopyTo(oPlain);
                            }
                            aData = oPlain.ToArray();
                        }
                        lock (oLock) {
                            oFiles[cLastFile] = aData;
                        }
                        Keep(cLastFile, aData);
                        Write(oStream, "+OK");
                        break;
                    case "ELCHECK_SENDFILE":
                        byte[] aSent = null;
                        lock (oLock) {
                            if (cLastFile != null) {
                                oFiles.TryGetValue(cLastFile, out aSent);
                            }
                        }
                        if (aSent == null || aSent.Length.ToString() != cArgument) {
                            Write(oStream, "-ERR 82 File size does not match");
                            break;
                        }
                        lock (oLock) {
                            oFiles[cLastFile.Substring(0, 8) + "R" + cLastFile.Substring(9)] = Encoding.UTF8.GetBytes(StatusReport(aSent));
                        }
                        Write(oStream, "+OK " + cLastFile);
                        break;
                    case "ELGETFILE_SAMEPORT":
                        byte[] aFile = null;
                        lock (oLock) {
                            if (bLoggedIn) {
                                oFiles.TryGetValue(cArgument, out aFile);
                            }
                        }
                        if (aFile == null) {
                            Write(oStream, "-ERR 84 File " + cArgument + " is no longer available or unknown");
                            break;
                        }
                        Write(oStream, "150 " + aFile.Length);
                        WriteTransport(oStream, aFile.Length >= CompressLimit ? Gzip(aFile) : aFile);
                        Write(oStream, "+OK");
                        break;
                    case "ELDISCONNECT":
                        Write(oStream, "+OK");
                        return;
                    default:
                        Write(oStream, "-ERR 70 Unknown command " + cCommand);
                        break;
                }
            }
        }

        static byte[] ReadTransport(Stream oStream) {
            var oData = new MemoryStream();
            int a = oStream.ReadByte();
            while (a >= 0) {
                int b = oStream.ReadByte();
                if (a == 0xEA && b == 0xEA) {
                    break;
                }
                if (a == 0x5C && b == 0xEA) {
                    oData.WriteByte(0xEA);
                    a = oStream.ReadByte();
                    continue;
                }
                oData.WriteByte((byte)a);
                a = b;
            }
            return oData.ToArray();
        }

        static void WriteTransport(Stream oStream, byte[] aData) {
            var oData = new MemoryStream();
            foreach (byte b in aData) {
                if (b == 0xEA) {
                    oData.WriteByte(0x5C);
                }
                oData.WriteByte(b);
            }
            oData.WriteByte(0xEA);
            oData.WriteByte(0xEA);
            oStream.Write(oData.ToArray(), 0, (int)oData.Length);
            oStream.Flush();
        }

        static byte[] Gzip(byte[] aData) {
            var oZipped = new MemoryStream();
            using (var oZip = new GZipStream(oZipped, CompressionMode.Compress, true)) {
                oZip.Write(aData, 0, aData.Length);
            }
            return oZipped.ToArray();
        }

        /// <summary>The pain.002 status report to a pain.001: its message id and number of
        /// transactions, accepted (ACCP), or rejected (RJCT) when it does not parse.</summary>
        static string StatusReport(byte[] aPain) {
            XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.002.001.03";
            string cMessage = null, cCount = null;
            try {
                var oPain = XDocument.Load(new MemoryStream(aPain));
                cMessage = oPain.Descendants().Where(e => e.Name.LocalName == "MsgId").Select(e => e.Value).FirstOrDefault();
                cCount = oPain.Descendants().Count(e => e.Name.LocalName == "CdtTrfTxInf").ToString(CultureInfo.InvariantCulture);
            } catch (System.Xml.XmlException) {
            }
            var oReport = new XElement(ns + "Document", new XElement(ns + "CstmrPmtStsRpt",
                new XElement(ns + "GrpHdr", new XElement(ns + "MsgId", "STS-" + DateTime.Now.ToString("yyyyMMddHHmmssfff")), new XElement(ns + "CreDtTm", DateTime.Now.ToString("s"))),
                new XElement(ns + "OrgnlGrpInfAndSts", new XElement(ns + "OrgnlMsgId", cMessage ?? "NOTPROVIDED"), new XElement(ns + "OrgnlMsgNmId", "pain.001"),
                    new XElement(ns + "OrgnlNbOfTxs", cCount ?? "0"), new XElement(ns + "GrpSts", cCount == null ? "RJCT" : "ACCP"))));
            return new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + oReport;
        }
    }
}
