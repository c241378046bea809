// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): a PNG canvas drawn
// with System.Drawing (libgdiplus under Mono) at the given resolution in pixels per inch.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace Codecrete.SwissQRBill.Generator.Canvas
{
    public class PNGCanvas : ICanvas
    {
        private readonly Bitmap bitmap;
        private readonly Graphics graphics;
        private readonly string fontFamily;
        private readonly double pixelsPerMm;

        public PNGCanvas(double width, double height, int resolution, string fontFamily)
        {
            Width = width;
            Height = height;
            this.fontFamily = fontFamily;
            pixelsPerMm = resolution / 25.4;
            bitmap = new Bitmap((int)(width / 25.4 * resolution + 0.5), (int)(height / 25.4 * resolution + 0.5), PixelFormat.Format24bppRgb);
            bitmap.SetResolution(resolution, resolution);
            graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.None;
            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            graphics.Clear(Color.White);
        }

        public double Width { get; }
        public double Height { get; }

        public void FillRectangle(double x, double y, double width, double height, bool white)
        {
            // Whole pixels on both edges, so that adjacent rectangles (QR modules) leave no gap.
            int left = (int)Math.Round(P(x)), top = (int)Math.Round(P(y));
            graphics.FillRectangle(white ? Brushes.White : Brushes.Black, left, top, (int)Math.Round(P(x + width)) - left, (int)Math.Round(P(y + height)) - top);
        }

        public void DrawLine(double x1, double y1, double x2, double y2, double lineWidth)
        {
            using (var pen = new Pen(Color.Black, P(lineWidth)))
                graphics.DrawLine(pen, P(x1), P(y1), P(x2), P(y2));
        }

        public void DrawCircle(double centerX, double centerY, double radius, double lineWidth)
        {
            using (var pen = new Pen(Color.Black, P(lineWidth)))
                graphics.DrawEllipse(pen, P(centerX - radius), P(centerY - radius), P(2 * radius), P(2 * radius));
        }

        public void PutText(string text, double x, double y, double fontSizePt, bool bold)
        {
            var style = bold ? FontStyle.Bold : FontStyle.Regular;
            double sizeMm = fontSizePt * 25.4 / 72;
            using (var font = new Font(fontFamily, P(sizeMm), style, GraphicsUnit.Pixel))
            {
                // DrawString places the top of the line; move it up by the font's ascent.
                double ascentMm = sizeMm * font.FontFamily.GetCellAscent(style) / font.FontFamily.GetEmHeight(style);
                graphics.DrawString(text, font, Brushes.Black, P(x), P(y - ascentMm), StringFormat.GenericTypographic);
            }
        }

        public byte[] ToByteArray()
        {
            graphics.Flush();
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private float P(double mm) => (float)(mm * pixelsPerMm);

        public void Dispose()
        {
            graphics.Dispose();
            bitmap.Dispose();
        }
    }
}
