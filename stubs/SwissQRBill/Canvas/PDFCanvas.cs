// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): a one-page PDF
// canvas written by a minimal PDF writer (uncompressed content, the standard Helvetica fonts).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Codecrete.SwissQRBill.Generator.Canvas
{
    public class PDFCanvas : ICanvas
    {
        private const double PointsPerMm = 72 / 25.4;
        private readonly StringBuilder content = new StringBuilder();

        public PDFCanvas(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }

        public void FillRectangle(double x, double y, double width, double height, bool white)
        {
            content.Append(white ? "1 g\n" : "0 g\n");
            content.Append(X(x)).Append(' ').Append(Y(y + height)).Append(' ').Append(N(width)).Append(' ').Append(N(height)).Append(" re f\n");
        }

        public void DrawLine(double x1, double y1, double x2, double y2, double lineWidth)
        {
            content.Append(N(lineWidth)).Append(" w ").Append(X(x1)).Append(' ').Append(Y(y1)).Append(" m ")
                .Append(X(x2)).Append(' ').Append(Y(y2)).Append(" l S\n");
        }

        public void DrawCircle(double centerX, double centerY, double radius, double lineWidth)
        {
            // Four Bezier curves, each a quarter of the circle.
            double k = 0.5523 * radius;
            content.Append(N(lineWidth)).Append(" w ").Append(X(centerX + radius)).Append(' ').Append(Y(centerY)).Append(" m\n");
            double[,] quarters =
            {
                { radius, -k, k, -radius, 0, -radius }, { -k, -radius, -radius, -k, -radius, 0 },
                { -radius, k, -k, radius, 0, radius }, { k, radius, radius, k, radius, 0 }
            };
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 6; j += 2)
                    content.Append(X(centerX + quarters[i, j])).Append(' ').Append(Y(centerY + quarters[i, j + 1])).Append(' ');
                content.Append("c\n");
            }
            content.Append("S\n");
        }

        public void PutText(string text, double x, double y, double fontSizePt, bool bold)
        {
            content.Append("0 g BT /").Append(bold ? "F2 " : "F1 ").Append(fontSizePt.ToString("0.#", CultureInfo.InvariantCulture))
                .Append(" Tf ").Append(X(x)).Append(' ').Append(Y(y)).Append(" Td (");
            foreach (char c in text)
            {
                // WinAnsiEncoding equals Latin-1 from 0xA0 on; other characters are replaced.
                if (c == '(' || c == ')' || c == '\\')
                    content.Append('\\').Append(c);
                else if (c >= ' ' && c <= '~')
                    content.Append(c);
                else
                    content.Append('\\').Append(System.Convert.ToString(c >= 0xA0 && c <= 0xFF ? (int)c : (int)'?', 8).PadLeft(3, '0'));
            }
            content.Append(") Tj ET\n");
        }

        public byte[] ToByteArray()
        {
            string stream = content.ToString();
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(Width) + " " + N(Height) + "] /Contents 4 0 R"
                    + " /Resources << /Font << /F1 5 0 R /F2 6 0 R >> >> >>",
                "<< /Length " + stream.Length + " >>\nstream\n" + stream + "endstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            // The whole file is ASCII: characters above 0x7E were written as octal escapes.
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public void Dispose()
        {
        }

        private static string N(double mm) => (mm * PointsPerMm).ToString("0.###", CultureInfo.InvariantCulture);

        private static string X(double mm) => N(mm);

        private string Y(double mm) => N(Height - mm);
    }
}
