// Part of the VALBERA stand-in (see ValberaServer.cs): draws a form's pages, each area as a box with
// its name and the value given for it, as SVG (page backgrounds and pictures), PDF (PrintToPdf) and
// PostScript (the FormMaker print service). A4, areas placed in mm from the top left.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Valbera.StandIn {
    static class Drawing {
        const double PageWidth = 210, PageHeight = 297, Pt = 72 / 25.4;

        static string N(double d) { return d.ToString("0.##", CultureInfo.InvariantCulture); }

        static string Text(Area a, Dictionary<string, string> oValues) {
            return oValues.TryGetValue(a.Name, out string cValue) ? a.Name + ": " + cValue : a.Name;
        }

        public static string Svg(Document oDoc, int nPage, Dictionary<string, string> oValues) {
            var oSvg = new StringBuilder("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + N(PageWidth) + "mm\" height=\"" + N(PageHeight) + "mm\" viewBox=\"0 0 " + N(PageWidth) + " " + N(PageHeight) + "\">");
            oSvg.Append("<text x=\"10\" y=\"10\" font-size=\"5\">" + System.Security.SecurityElement.Escape(oDoc.Name) + " " + nPage + "/" + oDoc.Pages + "</text>");
            foreach (Area a in oDoc.Areas.Where(a => a.PagePosition == nPage)) {
                oSvg.Append("<rect x=\"" + N(a.X) + "\" y=\"" + N(a.Y) + "\" width=\"" + N(a.Width) + "\" height=\"" + N(a.Height) + "\" fill=\"none\" stroke=\"black\" stroke-width=\"0.2\"/>");
                oSvg.Append("<text x=\"" + N(a.X + 1) + "\" y=\"" + N(a.Y + a.Height - 2) + "\" font-size=\"3\">" + System.Security.SecurityElement.Escape(Text(a, oValues)) + "</text>");
            }
            return oSvg.Append("</svg>").ToString();
        }

        static string PsString(string c) {
            return "(" + c.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
        }

        /// <summary>The drawing operators of one page, shared by PDF and PostScript (same coordinates).</summary>
        static string PageOperators(Document oDoc, int nPage, Dictionary<string, string> oValues, bool bPdf) {
            var oOps = new StringBuilder();
            string cTitle = PsString(oDoc.Name + " " + nPage + "/" + oDoc.Pages);
            double nTop = (PageHeight - 10) * Pt;
            oOps.Append(bPdf ? "BT /F1 14 Tf " + N(10 * Pt) + " " + N(nTop) + " Td " + cTitle + " Tj ET\n"
                             : "/Helvetica findfont 14 scalefont setfont " + N(10 * Pt) + " " + N(nTop) + " moveto " + cTitle + " show\n");
            foreach (Area a in oDoc.Areas.Where(a => a.PagePosition == nPage)) {
                double x = a.X * Pt, y = (PageHeight - a.Y - a.Height) * Pt, w = a.Width * Pt, h = a.Height * Pt;
                string cText = PsString(Text(a, oValues));
                oOps.Append(bPdf ? N(x) + " " + N(y) + " " + N(w) + " " + N(h) + " re S\nBT /F1 9 Tf " + N(x + 3) + " " + N(y + 6) + " Td " + cText + " Tj ET\n"
                                 : N(x) + " " + N(y) + " " + N(w) + " " + N(h) + " rectstroke\n/Helvetica findfont 9 scalefont setfont " + N(x + 3) + " " + N(y + 6) + " moveto " + cText + " show\n");
            }
            return oOps.ToString();
        }

        /// <summary>One PostScript page per entry of oPages; entry i is page (i mod Pages) + 1 of the form.</summary>
        public static byte[] PostScript(Document oDoc, List<Dictionary<string, string>> oPages) {
            var oPs = new StringBuilder("%!PS-Adobe-3.0\n%%Title: " + oDoc.Name + "\n%%Pages: " + oPages.Count + "\n%%EndComments\n");
            for (int i = 0; i < oPages.Count; i++) {
                oPs.Append("%%Page: " + (i + 1) + " " + (i + 1) + "\n" + PageOperators(oDoc, i % oDoc.Pages + 1, oPages[i], false) + "showpage\n");
            }
            return Encoding.GetEncoding("ISO-8859-1").GetBytes(oPs.Append("%%EOF\n").ToString());
        }

        /// <summary>A PDF 1.4 file with one page per entry of oPages, as for PostScript.</summary>
        public static byte[] Pdf(Document oDoc, List<Dictionary<string, string>> oPages) {
            var oObjects = new List<string> {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", oPages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + oPages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            Encoding oLatin1 = Encoding.GetEncoding("ISO-8859-1");
            for (int i = 0; i < oPages.Count; i++) {
                string cStream = PageOperators(oDoc, i % oDoc.Pages + 1, oPages[i], true);
                oObjects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(PageWidth * Pt) + " " + N(PageHeight * Pt) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                oObjects.Add("<< /Length " + oLatin1.GetByteCount(cStream) + " >>\nstream\n" + cStream + "endstream");
            }
            var oPdf = new StringBuilder("%PDF-1.4\n");
            var oOffsets = new List<int>();
            for (int i = 0; i < oObjects.Count; i++) {
                oOffsets.Add(oLatin1.GetByteCount(oPdf.ToString()));
                oPdf.Append((i + 1) + " 0 obj\n" + oObjects[i] + "\nendobj\n");
            }
            int nXref = oLatin1.GetByteCount(oPdf.ToString());
            oPdf.Append("xref\n0 " + (oObjects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int nOffset in oOffsets) {
                oPdf.Append(nOffset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            }
            oPdf.Append("trailer\n<< /Size " + (oObjects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + nXref + "\n%%EOF\n");
            return oLatin1.GetBytes(oPdf.ToString());
        }
    }
}
