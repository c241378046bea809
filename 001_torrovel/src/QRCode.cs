/*
 * Turns payment and address data into a Swiss QR bill drawn with the Codecrete.SwissQRBill library
 * and returns the result as a Base64 string of PNG or PDF bytes. Callers set the write-only code
 * properties first; Generate reads them, works out the canvas size, builds the Bill and draws it.
 * On any failure Generate stores the exception details in the public properties and then rethrows,
 * so a caller can read them after catching.
 */
using Codecrete.SwissQRBill.Generator;
using Codecrete.SwissQRBill.Generator.Canvas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace torrovel
{
    public class QrCode
    {
        /// <summary>
        /// Page height in millimetres used for the canvas when the output size is QrBillOnly.
        /// </summary>
        private const int WB_QRBILL_CUSTOM_HEIGHT = 107; 
        /// <summary>
        /// Default resolution handed to the PNG canvas when the caller passes none; the PDF canvas
        /// ignores it.
        /// </summary>
        private const int WB_QRBILL_PNG_DEFAULT_RESOLUTION = 600;

        public string Generate(
            string languageCode,
            string iban,
            string creditorName,
            string creditorStreet,
            string creditorBuildingNumber,
            string creditorPostalCode,
            string creditorTown,
            string creditorCountry,
            decimal? amount,
            string currency,
            string debtorName,
            string debtorStreet,
            string debtorBuildingNumber,
            string debtorPostalCode,
            string debtorTown,
            string debtorCountry,
            string reference,
            string unstructuredMessage,
            string billInformation,
            string alternativeSchemeParametersNameFirstLine,
            string alternativeSchemeParametersInstructionFirstLine,
            string alternativeSchemeParametersNameSecondLine,
            string alternativeSchemeParametersInstructionSecondLine,
            int resolution = WB_QRBILL_PNG_DEFAULT_RESOLUTION)
        {
            // Clears error state first so details from an earlier failed call never survive a
            // later successful one.
            ExceptionMessage = null;
            ExceptionValidationJson = null;
            ExceptionValidationMessages = null;
            ExceptionStack = null;
            try { 
                // An unparseable or null language code falls back to English instead of failing;
                // Enum.TryParse here is case-sensitive, so "en" also falls back.
                if (!Enum.TryParse(languageCode, out Language language)) language = Language.EN;
                // Enum.TryParse also accepts numeric strings, so an undefined number parses
                // successfully, reaches the default branch below and throws.
                if (!Enum.TryParse(OutputSizeCode, out OutputSize outputSize)) outputSize = OutputSize.QrCodeOnly;
                if (!Enum.TryParse(SeparatorTypeCode, out SeparatorType separatorType)) separatorType = SeparatorType.SolidLineWithScissors;
                double widthmm, heightmm;
                // Sets the canvas size in millimetres to match the chosen output; the drawing is
                // placed on a canvas of exactly this size.
                switch (outputSize)
                {
                    case OutputSize.QrCodeOnly:
                        heightmm = widthmm = 46;
                        break;
                    case OutputSize.QrBillOnly:
                        widthmm = 210;
                        // With any separator the library format becomes A4PortraitSheet, while
                        // widthmm and heightmm keep the 210 × 107 mm bill size set here.
                        if (separatorType != SeparatorType.None) { outputSize = OutputSize.A4PortraitSheet; }
                        heightmm = WB_QRBILL_CUSTOM_HEIGHT;
                        break;
                    case OutputSize.A4PortraitSheet:
                        widthmm = 210;
                        heightmm = 297;
                        break;
                    default:
                        // The code string is passed as the parameter name; the catch below records
                        // it and rethrows.
                        throw new ArgumentOutOfRangeException(OutputSizeCode);
                }
                // Both alternative schemes are always added, even when their name and instruction
                // arguments are null or empty.
                var bill = new Bill
                {
                    Format =
                    {
                        Language = language,
                        OutputSize = outputSize,
                        SeparatorType = separatorType
                    },
                    Amount = amount,
                    Currency = currency,
                    Account = iban,
                    Reference = reference,
                    Debtor = new Address()
                    {
                        Name = debtorName,
                        HouseNo = debtorBuildingNumber,
                        Street = debtorStreet,
                        PostalCode = debtorPostalCode,
                        Town = debtorTown,
                        CountryCode = debtorCountry
                    },
                    Creditor = new Address()
                    {
                        Name = creditorName,
                        HouseNo = creditorBuildingNumber,
                        Street = creditorStreet,
                        PostalCode = creditorPostalCode,
                        Town = creditorTown,
                        CountryCode = creditorCountry
                    },
                    UnstructuredMessage = unstructuredMessage,
                    BillInformation = billInformation,
                    AlternativeSchemes = new List<AlternativeScheme>()
                    {
                        new AlternativeScheme()
                        {
                            Name = alternativeSchemeParametersNameFirstLine,
                            Instruction = alternativeSchemeParametersInstructionFirstLine
                        },
                        new AlternativeScheme()
                        {
                            Name = alternativeSchemeParametersNameSecondLine,
                            Instruction = alternativeSchemeParametersInstructionSecondLine
                        }
                    }
                };

                // Matched exactly, so "png" or "pdf" in lower case reach the default branch and
                // throw.
                switch (CanvasTypeCode)
                {
                    case "PNG":
                        // Font and resolution apply only to PNG output; the PDF canvas is built
                        // from the size alone.
                        using (var pngCanvas = new PNGCanvas(widthmm, heightmm, resolution, Font))
                        {
                            QRBill.Draw(bill, pngCanvas);
                            // The bytes are read before the using block disposes the canvas.
                            return Convert.ToBase64String(pngCanvas.ToByteArray());
                        }

                    case "PDF":
                        using (var pdfCanvas = new PDFCanvas(widthmm, heightmm))
                        {
                            QRBill.Draw(bill, pdfCanvas);
                            return Convert.ToBase64String(pdfCanvas.ToByteArray());
                        }

                    default:
                        throw new ArgumentOutOfRangeException(CanvasTypeCode);
                }
            } catch (Exception ex)
            {
                ExceptionMessage = ex.Message;
                ExceptionStack = ex.StackTrace;
                // Only library validation failures carry a ValidationResult; for other exceptions
                // the validation properties stay null.
                if (ex is QRBillValidationException vex)
                {
                    // Serializes the whole validation result to JSON and decodes the stream bytes
                    // as UTF-8.
                    var serializer = new DataContractJsonSerializer(typeof(ValidationResult));
                    using (var stream = new System.IO.MemoryStream())
                    {
                        serializer.WriteObject(stream, vex.Result);
                        var jsonResult = Encoding.UTF8.GetString(stream.ToArray());
                        ExceptionValidationJson = jsonResult;
                    }
                    var messages = vex.Result.ValidationMessages;
                    ExceptionValidationMessages = messages;
                }
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        public string ExceptionMessage { get; private set; }
        public string ExceptionStack { get; private set; }
        public string ExceptionValidationJson { get; private set; }
        public List<ValidationMessage> ExceptionValidationMessages { get; private set; }

        public string ExceptionValidationFields
        {
            // Joins the field of each validation message with ";", so messages for fields X and Y
            // give "X;Y"; with no validation failure it returns an empty string.
            get { return ExceptionValidationMessages == null ? string.Empty : string.Join(";", ExceptionValidationMessages.Select(validationMessage => validationMessage.Field)); }
        }

        /// <summary>
        /// These settings have public setters and private getters: callers can only write them, and
        /// Generate reads them on each call.
        /// </summary>
        public string OutputSizeCode { private get; set; } = "QrCodeOnly";

        public string CanvasTypeCode { private get; set; } = "PNG";

        public string SeparatorTypeCode { private get; set; } = "SolidLineWithScissors";

        public string Font { private get; set; } = "Helvetica";

    }
}
