/*
 * Checks the QrCode wrapper's Generate by reading its output back: one fixed bill is rendered as
 * base64 PNG and as base64 PDF, and the QR symbol in each is decoded with ZXing and compared entry
 * by entry with the expected payload. Failing calls are checked for the error properties they
 * leave on the object. No PDF renderer is used, so Rasterize redraws only the page's filled
 * rectangles onto a bitmap. All calls go through the Generate helper, so the tests differ only in
 * the account, creditor name, reference and canvas code.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Codecrete.SwissQRBill.Generator;
using Xunit;
using ZXing;

namespace torrovel.Tests
{
    public class QrCodeTests
    {
        private const string QrIban = "CH44 3199 9123 0008 8901 2";
        private const string QrReference = "21 00000 00003 13947 14300 09017";

        // The ERP sets the codes and calls Generate; the base64 PNG and PDF each hold a QR
        // code whose text is the bill's Swiss QR payload, read back here from the drawn symbol.
        [Fact]
        public void GenerateGivesPngAndPdfWhoseQrCodeHoldsTheBill()
        {
            // The decoded payload, one entry per line. The account and reference lose their
            // spaces, and creditor and debtor are structured addresses (S). The seven empty
            // entries after the creditor's country are the unused ultimate creditor, and 1949.75m
            // comes out as 1949.75.
            string[] expected =
            {
                "SPC", "0200", "1", "CH4431999123000889012",
                "S", "Robert Schneider AG", "Rue du Lac", "1268", "2501", "Biel", "CH", "", "", "", "", "", "", "",
                "1949.75", "CHF",
                "S", "Pia-Maria Rutschmann-Schnyder", "Grosse Marktgasse", "28", "9400", "Rorschach", "CH",
                "QRR", "210000000003139471430009017", "Auftrag vom 15.06.2020", "EPD", "", "eBill/B/41010560425610173"
            };
            var qrCode = new QrCode { OutputSizeCode = "QrBillOnly", SeparatorTypeCode = "None", CanvasTypeCode = "PNG" };
            using (var png = new Bitmap(new MemoryStream(Convert.FromBase64String(Generate(qrCode, QrIban, "Robert Schneider AG", QrReference)))))
                Assert.Equal(expected, Decode(png).Split('\n'));

            // The same object is reused, so only the canvas code differs between the two renders.
            qrCode.CanvasTypeCode = "PDF";
            // ASCII turns every byte above 127 into '?'; the header, MediaBox and drawing lines
            // that Rasterize reads are still found as text.
            string pdf = Encoding.ASCII.GetString(Convert.FromBase64String(Generate(qrCode, QrIban, "Robert Schneider AG", QrReference)));
            Assert.StartsWith("%PDF-", pdf);
            using (var page = Rasterize(pdf))
                Assert.Equal(expected, Decode(page).Split('\n'));
        }

        // Invalid bill data: Generate rethrows the validation error and leaves the fields at
        // fault, the message and the JSON of the result for the ERP.
        [Theory]
        [InlineData("CH44 3199 9123 0008 8901 3", null, QrReference, "account;creditor.name")]
        public void InvalidBillFillsTheValidationProperties(string iban, string creditorName, string reference, string fields)
        {
            var qrCode = new QrCode();
            Assert.Throws<QRBillValidationException>(() => Generate(qrCode, iban, creditorName, reference));
            Assert.Equal(fields, qrCode.ExceptionValidationFields);
            Assert.Contains("\"Field\":\"" + fields.Split(';')[0] + "\"", qrCode.ExceptionValidationJson);
            Assert.NotNull(qrCode.ExceptionMessage);
        }

        // An unknown canvas code throws with the code as message; the next good call clears it.
        [Fact]
        public void UnknownCanvasCodeThrowsAndTheNextCallClearsTheError()
        {
            // An error that is not a validation error leaves the validation fields as an empty
            // string, not null, as asserted below.
            var qrCode = new QrCode { CanvasTypeCode = "SVG" };
            Assert.Throws<ArgumentOutOfRangeException>(() => Generate(qrCode, QrIban, "Robert Schneider AG", QrReference));
            Assert.Contains("SVG", qrCode.ExceptionMessage);
            Assert.Equal("", qrCode.ExceptionValidationFields);

            qrCode.CanvasTypeCode = "PNG";
            Assert.NotEmpty(Generate(qrCode, QrIban, "Robert Schneider AG", QrReference));
            // The object still carries the failed call's error, so these assertions prove that a
            // successful Generate resets the message and stack.
            Assert.Null(qrCode.ExceptionMessage);
            Assert.Null(qrCode.ExceptionStack);
        }

        private static string Generate(QrCode qrCode, string iban, string creditorName, string reference)
        {
            return qrCode.Generate("DE", iban, creditorName, "Rue du Lac", "1268", "2501", "Biel", "CH",
                1949.75m, "CHF", "Pia-Maria Rutschmann-Schnyder", "Grosse Marktgasse", "28", "9400", "Rorschach", "CH",
                reference, "Auftrag vom 15.06.2020", null, "eBill", "eBill/B/41010560425610173", null, null, 300);
        }

        private static string Decode(Bitmap bitmap)
        {
            // Assert.NotNull below turns a symbol ZXing cannot find into a test failure rather
            // than a NullReferenceException on result.Text.
            var reader = new BarcodeReader { Options = { PossibleFormats = new[] { BarcodeFormat.QR_CODE }, TryHarder = true, CharacterSet = "UTF-8" } };
            var result = reader.Decode(bitmap);
            Assert.NotNull(result);
            return result.Text;
        }

        /// <summary>Draws the PDF page's filled rectangles ("0 g"/"1 g" colours), 4 pixels a point.</summary>
        private static Bitmap Rasterize(string pdf)
        {
            const float scale = 4;
            // Page size in points from a MediaBox whose origin is 0 0; a box written any other way
            // does not match, and float.Parse then fails.
            var mediaBox = Regex.Match(pdf, @"/MediaBox \[0 0 (\S+) (\S+)\]");
            float width = Number(mediaBox.Groups[1].Value), height = Number(mediaBox.Groups[2].Value);
            var bitmap = new Bitmap((int)(width * scale), (int)(height * scale));
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                var brush = Brushes.Black;
                foreach (string line in pdf.Split('\n'))
                {
                    // The colour of the last 0 g or 1 g line, the PDF gray fill levels, stays in
                    // force for every following rectangle; black is used before any such line.
                    if (line == "0 g" || line == "1 g")
                        brush = line == "0 g" ? Brushes.Black : Brushes.White;
                    var rectangle = Regex.Match(line, @"^(\S+) (\S+) (\S+) (\S+) re f$");
                    if (rectangle.Success)
                    {
                        float x = Number(rectangle.Groups[1].Value), y = Number(rectangle.Groups[2].Value);
                        float w = Number(rectangle.Groups[3].Value), h = Number(rectangle.Groups[4].Value);
                        // PDF y grows upward from the bottom edge and the bitmap's grows downward
                        // from the top, so the top row is height - y - h; y 10 and h 5 on a
                        // 100-point page give (100 - 10 - 5) * 4 = 340.
                        graphics.FillRectangle(brush, x * scale, (height - y - h) * scale, w * scale, h * scale);
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Invariant culture so a decimal point parses the same on machines whose locale uses a
        /// comma.
        /// </summary>
        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }
}
