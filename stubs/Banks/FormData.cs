// Request bodies as the bank stand-ins read them: query strings
// and url-encoded forms (name=value&...), multipart/form-data parts, the session cookie, and the
// DTA and pain.001 payment files they are sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Banks.StandIn {
    /// <summary>One part of a multipart/form-data body.</summary>
    public sealed class FormPart {
        public string Name;
        public string FileName;
        public byte[] Content;

        public string Text {
            get { return BankServer.Latin1.GetString(Content); }
        }
    }

    public static class FormData {
        /// <summary>name=value pairs of a query or url-encoded form; a name given twice keeps its first value.</summary>
        public static Dictionary<string, string> Fields(string cText) {
            var oFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string cPair in (cText ?? string.Empty).Split('&')) {
                if (cPair.Length == 0) {
                    continue;
                }
                int i = cPair.IndexOf('=');
                string cName = Decode(i < 0 ? cPair : cPair.Substring(0, i));
                if (!oFields.ContainsKey(cName)) {
                    oFields[cName] = i < 0 ? string.Empty : Decode(cPair.Substring(i + 1));
                }
            }
            return oFields;
        }

        /// <summary>The query's fields and the body's (url-encoded) fields together.</summary>
        public static Dictionary<string, string> Fields(BankRequest oRequest) {
            var oFields = Fields(oRequest.Query);
            foreach (var oField in Fields(BankServer.Latin1.GetString(oRequest.Body))) {
                if (!oFields.ContainsKey(oField.Key)) {
                    oFields[oField.Key] = oField.Value;
                }
            }
            return oFields;
        }

        static string Decode(string cText) {
            try {
                return Uri.UnescapeDataString(cText.Replace('+', ' '));
            } catch (UriFormatException) {
                return cText;
            }
        }

        /// <summary>The parts of a multipart body; the boundary is read from its first line.</summary>
        public static List<FormPart> Parts(byte[] aBody) {
            var oParts = new List<FormPart>();
            string cBody = BankServer.Latin1.GetString(aBody);
            int nEnd = cBody.IndexOf("\r\n", StringComparison.Ordinal);
            if (!cBody.StartsWith("--", StringComparison.Ordinal) || nEnd < 0) {
                return oParts;
            }
            string cDelimiter = "\r\n" + cBody.Substring(0, nEnd);
            int nStart = nEnd + 2;
            while (true) {
                int nNext = cBody.IndexOf(cDelimiter, nStart, StringComparison.Ordinal);
                if (nNext < 0) {
                    break;
                }
                string cPart = cBody.Substring(nStart, nNext - nStart);
                int nHead = cPart.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                string cHead = nHead < 0 ? cPart : cPart.Substring(0, nHead);
                oParts.Add(new FormPart {
                    Name = Attribute(cHead, "name"),
                    FileName = Attribute(cHead, "filename"),
                    Content = BankServer.Latin1.GetBytes(nHead < 0 ? string.Empty : cPart.Substring(nHead + 4))
                });
                nStart = nNext + cDelimiter.Length;
                if (cBody.Substring(nStart).StartsWith("--", StringComparison.Ordinal)) {
                    break;
                }
                nStart = cBody.IndexOf("\r\n", nStart, StringComparison.Ordinal) + 2;
            }
            return oParts;
        }

        /// <summary>An attribute of the Content-Disposition header (name, filename), quotes removed.</summary>
        static string Attribute(string cHead, string cName) {
            foreach (string cLine in cHead.Split(new[] { "\r\n" }, StringSplitOptions.None)) {
                if (!cLine.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }
                foreach (string cItem in cLine.Split(';')) {
                    int i = cItem.IndexOf('=');
                    if (i > 0 && cItem.Substring(0, i).Trim().Equals(cName, StringComparison.OrdinalIgnoreCase)) {
                        return cItem.Substring(i + 1).Trim().Trim('"');
                    }
                }
            }
            return null;
        }

        public static FormPart Part(List<FormPart> oParts, string cName, bool bFile = false) {
            return oParts.Find(p => p.Name == cName && (p.FileName != null) == bFile);
        }

        /// <summary>The value of a cookie the client sent.</summary>
        public static string Cookie(BankRequest oRequest, string cName) {
            foreach (string cItem in (oRequest.Header("Cookie") ?? string.Empty).Split(';')) {
                int i = cItem.IndexOf('=');
                if (i > 0 && cItem.Substring(0, i).Trim() == cName) {
                    return cItem.Substring(i + 1).Trim();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A Swiss DTA payment file as the stand-ins check it: records of 128-character segments, one a
    /// line (or back to back without line breaks); each segment starts with its number 01 to 05, each
    /// 01 segment names a known transaction type in columns 49-51, and an 890 total record closes it.
    /// </summary>
    public static class DtaFile {
        static readonly string[] Types = { "826", "827", "830", "832", "836", "837", "890" };

        /// <summary>Null when the file is usable, else why not; counts its payment orders and its wrong segments.</summary>
        public static string Check(string cText, out int nOrders, out int nWrong) {
            string[] aSegments = Segments(cText).Where(c => c.Trim().Length > 0).ToArray();
            Func<string, string> fType = c => c.StartsWith("01") && c.Length >= 51 && Types.Contains(c.Substring(48, 3)) ? c.Substring(48, 3) : null;
            nOrders = aSegments.Count(c => fType(c) != null && fType(c) != "890");
            nWrong = aSegments.Count(c => c.Length < 2 || c[0] != '0' || c[1] < '1' || c[1] > '5' || (c.StartsWith("01") && fType(c) == null));
            if (nOrders == 0) {
                return "Keine gültigen Aufträge.";
            }
            return aSegments.Any(c => fType(c) == "890") ? null : "Totalrecord (890) fehlt.";
        }

        /// <summary>The file's segments: its lines, or its runs of 128 characters when it has no line breaks.</summary>
        public static string[] Segments(string cText) {
            return cText.Contains("\n")
                ? cText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                : Enumerable.Range(0, (cText.Length + 127) / 128).Select(i => cText.Substring(i * 128, Math.Min(128, cText.Length - i * 128))).ToArray();
        }
    }

    /// <summary>A pain.001 credit transfer initiation as the stand-ins check it.</summary>
    public static class Pain001File {
        /// <summary>Null when it is a pain.001 with transfers, else why not; counts its transfers (CdtTrfTxInf).</summary>
        public static string Check(string cText, out int nOrders) {
            nOrders = 0;
            try {
                XElement oRoot = XDocument.Parse(cText).Root;
                nOrders = oRoot.Descendants().Count(e => e.Name.LocalName == "CdtTrfTxInf");
                return oRoot.Descendants().Any(e => e.Name.LocalName == "CstmrCdtTrfInitn") && nOrders > 0 ? null : "Keine Überweisungen (pain.001).";
            } catch (System.Xml.XmlException e) {
                return "Kein XML: " + e.Message;
            }
        }
    }
}
