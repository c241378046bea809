// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): what QRBill.Draw
// draws on. Lengths are millimetres from the top left corner; a text's y is its baseline.
using System;

namespace Codecrete.SwissQRBill.Generator.Canvas
{
    public interface ICanvas : IDisposable
    {
        double Width { get; }
        double Height { get; }
        void FillRectangle(double x, double y, double width, double height, bool white);
        void DrawLine(double x1, double y1, double x2, double y2, double lineWidth);
        void DrawCircle(double centerX, double centerY, double radius, double lineWidth);
        void PutText(string text, double x, double y, double fontSizePt, bool bold);
        byte[] ToByteArray();
    }
}
