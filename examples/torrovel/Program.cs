// Example: does the FoxPro ERP's part for torrovel (001) with the Swiss QR bill stand-in in
// stubs/SwissQRBill. Usage: TorrovelExample.exe [output folder] [IBAN] [reference]
using System;
using System.IO;
using torrovel;

namespace TorrovelExample
{
    class Program
    {
        static void Main(string[] args)
        {
            // The defaults are the current directory and the given IBAN and reference, each
            // overridden by an argument in turn.
            string folder = args.Length > 0 ? args[0] : ".";
            string iban = args.Length > 1 ? args[1] : "CH44 3199 9123 0008 8901 2";
            string reference = args.Length > 2 ? args[2] : "21 00000 00003 13947 14300 09017";
            // CreateDirectory also makes missing parent folders and does nothing when the folder
            // already exists.
            Directory.CreateDirectory(folder);
            // One QrCode object serves all three bills. Its settings carry over between calls: the
            // separator set once applies to all three, and the third bill keeps the A4 sheet and
            // PDF of the second.
            var qrCode = new QrCode();

            qrCode.OutputSizeCode = "QrBillOnly";
            qrCode.CanvasTypeCode = "PNG";
            qrCode.SeparatorTypeCode = "SolidLineWithScissors";
            Generate(qrCode, Path.Combine(folder, "bill.png"), iban, reference);

            qrCode.OutputSizeCode = "A4PortraitSheet";
            qrCode.CanvasTypeCode = "PDF";
            Generate(qrCode, Path.Combine(folder, "bill.pdf"), iban, reference);

            // The same bill with a mistyped IBAN: the ERP reads the error properties.
            Generate(qrCode, Path.Combine(folder, "bad-iban.pdf"), "CH44 3199 9123 0008 8901 3", reference);
        }

        /// <summary>
        /// Generate answers the picture as Base64, which is decoded and written unchanged to the
        /// file. Any exception is caught, and the message is read from the QrCode's Exception
        /// properties rather than from the exception, as the caller reads them.
        /// </summary>
        static void Generate(QrCode qrCode, string file, string iban, string reference)
        {
            try
            {
                // The creditor, amount, currency, debtor, reference and both text fields are
                // fixed, so the three calls differ only in IBAN, reference and output settings.
                string base64 = qrCode.Generate("DE", iban, "Robert Schneider AG", "Rue du Lac", "1268", "2501", "Biel", "CH",
                    1949.75m, "CHF", "Pia-Maria Rutschmann-Schnyder", "Grosse Marktgasse", "28", "9400", "Rorschach", "CH",
                    reference, "Auftrag vom 15.06.2020", "//S1/10/10201409/11/200701/20/140.000-53/30/102673831/31/200615/32/7.7/33/7.7:139.40/40/0:30",
                    "eBill", "eBill/B/41010560425610173", null, null, 300);
                File.WriteAllBytes(file, Convert.FromBase64String(base64));
                Console.WriteLine("Written: " + file);
            }
            catch (Exception)
            {
                Console.WriteLine("ExceptionMessage: " + qrCode.ExceptionMessage);
                Console.WriteLine("ExceptionValidationFields: " + qrCode.ExceptionValidationFields);
                Console.WriteLine("ExceptionValidationJson: " + qrCode.ExceptionValidationJson);
            }
        }
    }
}
