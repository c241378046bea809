// Stand-in for the Codecrete.SwissQRBill.Generator library (not served here): draws a Swiss QR bill
// (receipt and payment part, 210 x 105 mm at the bottom of the canvas) or its QR code alone. The
// QR symbol comes from QRCoder; the Swiss cross is drawn on its centre.
using Codecrete.SwissQRBill.Generator.Canvas;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Codecrete.SwissQRBill.Generator
{
    public static class QRBill
    {
        private const double BillHeight = 105, ReceiptWidth = 62, QrSize = 46;

        private static readonly Dictionary<Language, string[]> Labels = new Dictionary<Language, string[]>
        {
            // Receipt, payment part, account / payable to, reference, additional information,
            // currency, amount, acceptance point, payable by, payable by (name/address)
            [Language.EN] = new[] { "Receipt", "Payment part", "Account / Payable to", "Reference", "Additional information",
                "Currency", "Amount", "Acceptance point", "Payable by", "Payable by (name/address)" },
            [Language.DE] = new[] { "Empfangsschein", "Zahlteil", "Konto / Zahlbar an", "Referenz", "Zusätzliche Informationen",
                "Währung", "Betrag", "Annahmestelle", "Zahlbar durch", "Zahlbar durch (Name/Adresse)" },
            [Language.FR] = new[] { "Récépissé", "Section paiement", "Compte / Payable à", "Référence", "Informations supplémentaires",
                "Monnaie", "Montant", "Point de dépôt", "Payable par", "Payable par (nom/adresse)" },
            [Language.IT] = new[] { "Ricevuta", "Sezione pagamento", "Conto / Pagabile a", "Riferimento", "Informazioni supplementari",
                "Valuta", "Importo", "Punto di accettazione", "Pagabile da", "Pagabile da (nome/indirizzo)" }
        };

        /// <summary>Validates the bill (QRBillValidationException on errors) and draws it on the canvas.</summary>
        public static void Draw(Bill bill, ICanvas canvas)
        {
            var payload = Payload.Validate(bill);
            bool[,] modules = Symbol(payload.ToText());
            if (bill.Format.OutputSize == OutputSize.QrCodeOnly)
            {
                DrawQrCode(canvas, modules, 0, 0, Math.Min(canvas.Width, canvas.Height));
                return;
            }
            double top = canvas.Height - BillHeight;
            // Every separator type other than None gives a solid line with scissors in this stub,
            // whereas the library draws dashed or dotted lines for the types that name them, and
            // scissors only for the types with scissors.
            if (bill.Format.SeparatorType != SeparatorType.None)
            {
                canvas.DrawLine(ReceiptWidth, top, ReceiptWidth, canvas.Height, 0.2);
                DrawScissors(canvas, ReceiptWidth, top + 8, true);
                if (bill.Format.OutputSize == OutputSize.A4PortraitSheet)
                {
                    canvas.DrawLine(0, top, canvas.Width, top, 0.2);
                    DrawScissors(canvas, 8, top, false);
                }
            }
            string[] t = Labels[bill.Format.Language];

            // Receipt
            canvas.PutText(t[0], 5, top + 9, 11, true);
            var x = new TextColumn(canvas, 5, top + 15, 6, 8, 36);
            x.Section(t[2], AccountLines(payload));
            if (payload.Reference.Length > 0)
                x.Section(t[3], new[] { FormatReference(payload) });
            // Without a debtor this stub writes only the heading, unlike the library, which draws
            // an empty field with corner marks for the payer to fill in by hand; the same holds on
            // the payment part below.
            x.Section(payload.Debtor != null ? t[8] : t[9], AddressLines(payload.Debtor));
            DrawAmount(new TextColumn(canvas, 5, top + 70, 6, 8, 12), new TextColumn(canvas, 22, top + 70, 6, 8, 20), t, payload);
            canvas.PutText(t[7], 38, top + 85, 6, true);

            // Payment part
            canvas.PutText(t[1], ReceiptWidth + 5, top + 9, 11, true);
            DrawQrCode(canvas, modules, ReceiptWidth + 5, top + 17, QrSize);
            DrawAmount(new TextColumn(canvas, ReceiptWidth + 5, top + 70, 8, 10, 12), new TextColumn(canvas, ReceiptWidth + 20, top + 70, 8, 10, 20), t, payload);
            x = new TextColumn(canvas, ReceiptWidth + 56, top + 9, 8, 10, 45);
            x.Section(t[2], AccountLines(payload));
            if (payload.Reference.Length > 0)
                x.Section(t[3], new[] { FormatReference(payload) });
            var information = new[] { payload.UnstructuredMessage, payload.BillInformation }.Where(s => s.Length > 0).ToArray();
            if (information.Length > 0)
                x.Section(t[4], information);
            x.Section(payload.Debtor != null ? t[8] : t[9], AddressLines(payload.Debtor));
            double y = top + 92;
            foreach (var scheme in payload.AlternativeSchemes)
            {
                canvas.PutText(scheme.Name + (scheme.Name.Length > 0 ? ": " : "") + scheme.Instruction, ReceiptWidth + 5, y, 7, false);
                y += 3.5;
            }
        }

        /// <summary>The QR symbol's dark modules without the quiet zone (error correction M, UTF-8).</summary>
        private static bool[,] Symbol(string text)
        {
            using (var data = QRCodeGenerator.GenerateQrCode(text, QRCodeGenerator.ECCLevel.M, true))
            {
                const int quietZone = 4;
                int size = data.ModuleMatrix.Count - 2 * quietZone;
                var modules = new bool[size, size];
                for (int row = 0; row < size; row++)
                    for (int column = 0; column < size; column++)
                        modules[row, column] = data.ModuleMatrix[row + quietZone][column + quietZone];
                return modules;
            }
        }

        private static void DrawQrCode(ICanvas canvas, bool[,] modules, double x, double y, double size)
        {
            int count = modules.GetLength(0);
            double module = size / count;
            for (int row = 0; row < count; row++)
            {
                // Each run of dark modules in a row is one rectangle.
                for (int column = 0; column < count; column++)
                {
                    if (!modules[row, column])
                        continue;
                    int start = column;
                    while (column + 1 < count && modules[row, column + 1])
                        column++;
                    canvas.FillRectangle(x + start * module, y + row * module, (column - start + 1) * module, module, false);
                }
            }
            // The Swiss cross: 7 mm with a white border, a black square and a white cross.
            double centerX = x + size / 2, centerY = y + size / 2, scale = size / QrSize;
            canvas.FillRectangle(centerX - 3.5 * scale, centerY - 3.5 * scale, 7 * scale, 7 * scale, true);
            canvas.FillRectangle(centerX - 3 * scale, centerY - 3 * scale, 6 * scale, 6 * scale, false);
            canvas.FillRectangle(centerX - 0.6 * scale, centerY - 2 * scale, 1.2 * scale, 4 * scale, true);
            canvas.FillRectangle(centerX - 2 * scale, centerY - 0.6 * scale, 4 * scale, 1.2 * scale, true);
        }

        /// <summary>Scissors on a separator line, the blades pointing along it (down on a vertical line).</summary>
        private static void DrawScissors(ICanvas canvas, double x, double y, bool vertical)
        {
            double[] handleSides = { -0.9, 0.9 };
            foreach (double side in handleSides)
            {
                double[] ring = Turn(-2, side, vertical), bladeStart = Turn(-1.4, side * 0.6, vertical), bladeEnd = Turn(2.5, -side * 0.5, vertical);
                canvas.FillRectangle(x + ring[0] - 0.8, y + ring[1] - 0.8, 1.6, 1.6, true);
                canvas.DrawCircle(x + ring[0], y + ring[1], 0.6, 0.2);
                canvas.DrawLine(x + bladeStart[0], y + bladeStart[1], x + bladeEnd[0], y + bladeEnd[1], 0.25);
            }
        }

        private static double[] Turn(double along, double across, bool vertical) => vertical ? new[] { -across, along } : new[] { along, across };

        private static void DrawAmount(TextColumn currency, TextColumn amount, string[] t, Payload payload)
        {
            currency.Section(t[5], new[] { payload.Currency });
            // A missing amount leaves an empty line in this stub, whereas the library draws a
            // blank field with corner marks.
            amount.Section(t[6], new[] { payload.Amount.Length > 0 ? FormatAmount(payload.Amount) : "" });
        }

        private static IEnumerable<string> AccountLines(Payload payload)
        {
            return new[] { Group(payload.Account, 4, false) }.Concat(AddressLines(payload.Creditor));
        }

        private static IEnumerable<string> AddressLines(Address a)
        {
            if (a == null)
                return new string[0];
            return new[] { a.Name, (a.Street + " " + a.HouseNo).Trim(), (a.CountryCode == "CH" || a.CountryCode == "LI" ? "" : a.CountryCode + " - ") + a.PostalCode + " " + a.Town }
                .Where(line => line.Length > 0);
        }

        private static string FormatReference(Payload payload) => payload.ReferenceType == "QRR" ? Group(payload.Reference, 5, true) : Group(payload.Reference, 4, false);

        /// <summary>"1234567.5" gives "1 234 567.50".</summary>
        private static string FormatAmount(string amount)
        {
            string[] parts = amount.Split('.');
            return Group(parts[0], 3, true) + "." + parts[1];
        }

        private static string Group(string text, int size, bool fromRight)
        {
            int first = fromRight && text.Length % size != 0 ? text.Length % size : size;
            var groups = new List<string> { text.Substring(0, Math.Min(first, text.Length)) };
            for (int i = first; i < text.Length; i += size)
                groups.Add(text.Substring(i, Math.Min(size, text.Length - i)));
            return string.Join(" ", groups);
        }

        /// <summary>Writes headed sections of lines downwards, wrapping long lines at spaces.</summary>
        private class TextColumn
        {
            private readonly ICanvas canvas;
            private readonly double x, headingSize, textSize;
            private readonly int maxChars;
            private double y;

            public TextColumn(ICanvas canvas, double x, double y, double headingSize, double textSize, int maxChars)
            {
                this.canvas = canvas;
                this.x = x;
                this.y = y;
                this.headingSize = headingSize;
                this.textSize = textSize;
                this.maxChars = maxChars;
            }

            public void Section(string heading, IEnumerable<string> lines)
            {
                double lineHeight = textSize * 0.42;
                canvas.PutText(heading, x, y, headingSize, true);
                y += lineHeight;
                foreach (string line in lines.SelectMany(Wrap))
                {
                    canvas.PutText(line, x, y, textSize, false);
                    y += lineHeight;
                }
                y += lineHeight * 0.8;
            }

            private IEnumerable<string> Wrap(string line)
            {
                while (line.Length > maxChars)
                {
                    int cut = line.LastIndexOf(' ', maxChars);
                    if (cut <= 0)
                        cut = maxChars;
                    yield return line.Substring(0, cut);
                    line = line.Substring(cut).TrimStart();
                }
                yield return line;
            }
        }
    }
}
