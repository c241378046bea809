// Stand-in for Swiss Post's barcode label client library PostLogistics.WebServiceBarcode.Client,
// which no registry serves; it spoke to Swiss Post's barcode label web service. This stand-in
// does that service's work in process from what it is given: it checks the credentials, the
// franking licence, the addresses and the service codes, answers errors and warnings (codes and
// texts in the service's language), and generates an ident code and draws the label (LabelDrawing).
// The endpoint address is kept but nothing is sent to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using PostLogistics.WebServiceBarcode.Client.Messages;
using PostLogistics.WebServiceBarcode.Client.ServiceReference;

namespace PostLogistics.WebServiceBarcode.Client
{
    /// <summary>
    /// Language of the service's messages.
    /// </summary>
    public enum Language
    {
        FR = 1,
        IT = 2,
        DE = 3,
        EN = 4
    }

    /// <summary>
    /// The barcode label service.
    /// </summary>
    public class BarcodeWebService
    {
        static readonly string[] BasicServices = { "PRI", "ECO", "SEM" };
        static readonly string[] AdditionalServices = { "SI", "SP", "BLN", "FRA" };
        static readonly string[] DeliveryInstructions = { "ZAW3213", "ZAW3217", "ZAW3218", "ZAW3219" };
        static readonly string[] Layouts = { "A5", "A6", "A7" };
        static readonly string[] FileTypes = { "PDF", "PNG" };

        // Texts by code, in the order of Language: FR, IT, DE, EN.
        static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            { "E1001", new[] { "Nom d'utilisateur ou mot de passe manquant", "Nome utente o password mancante", "Benutzername oder Passwort fehlt", "User name or password missing" } },
            { "E1002", new[] { "Licence d'affranchissement manquante", "Licenza di affrancatura mancante", "Frankierlizenz fehlt", "Franking licence missing" } },
            { "E1003", new[] { "Adresse du destinataire incomplète : {0}", "Indirizzo del destinatario incompleto: {0}", "Empfängeradresse unvollständig: {0}", "Recipient address incomplete: {0}" } },
            { "E1004", new[] { "Adresse de l'expéditeur incomplète : {0}", "Indirizzo del mittente incompleto: {0}", "Absenderadresse unvollständig: {0}", "Sender address incomplete: {0}" } },
            { "E1005", new[] { "Code de prestation inconnu : {0}", "Codice di prestazione sconosciuto: {0}", "Unbekannter Leistungscode: {0}", "Unknown service code: {0}" } },
            { "E1006", new[] { "Une seule prestation de base (PRI, ECO, SEM) est requise : {0}", "È richiesta una sola prestazione di base (PRI, ECO, SEM): {0}", "Genau eine Grundleistung (PRI, ECO, SEM) nötig: {0}", "Exactly one basic service (PRI, ECO, SEM) is needed: {0}" } },
            { "E1007", new[] { "Données manquantes pour l'instruction de livraison {0}", "Dati mancanti per l'istruzione di consegna {0}", "Angaben zur Zustellanweisung {0} fehlen", "Data missing for delivery instruction {0}" } },
            { "E1008", new[] { "Format d'étiquette inconnu : {0}", "Formato d'etichetta sconosciuto: {0}", "Unbekanntes Etikettenformat: {0}", "Unknown label layout: {0}" } },
            { "E1009", new[] { "Type de fichier non pris en charge : {0}", "Tipo di file non supportato: {0}", "Dateityp nicht unterstützt: {0}", "File type not supported: {0}" } },
            { "W2001", new[] { "Code de prestation vide ignoré", "Codice di prestazione vuoto ignorato", "Leerer Leistungscode ignoriert", "Empty service code ignored" } },
        };

        static int serial = (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 900000);

        /// <param name="language">language of the messages</param>
        /// <param name="test">kept; the stand-in has no other environment to switch to</param>
        public BarcodeWebService(Language language, bool test)
        {
            Language = language;
        }

        public Language Language { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FrankingLicense { get; set; }
        public EndpointAddress EndpointAddress { get; set; }
        public string LabelLayout { get; set; } = "A6";
        public string ImageFileType { get; set; } = "PDF";
        /// <summary>Dots per inch of the drawn label.</summary>
        public int ImageResolution { get; set; } = 300;

        public BarcodeLabelRequest CreateLabelRequest()
        {
            return new BarcodeLabelRequest();
        }

        /// <summary>
        /// Checks the credentials, the licence, the layout and file type, the recipient and the
        /// combination of service codes.
        /// </summary>
        public ValidationResponse ValidateCombination(BarcodeLabelRequest request)
        {
            var response = new ValidationResponse();
            Check(request, response);
            return response;
        }

        /// <summary>
        /// Checks the request as ValidateCombination does and the sender; when all is right,
        /// generates an ident code and draws the label in the service's layout and file type.
        /// </summary>
        public BarcodeLabelResponse GenerateLabel(SenderAddress sender, BarcodeLabelRequest request)
        {
            var response = new BarcodeLabelResponse();
            List<string> codes = Check(request, response);
            var missing = new List<string>();
            if (string.IsNullOrWhiteSpace(sender.Name1)) missing.Add("Name1");
            if (string.IsNullOrWhiteSpace(sender.Street)) missing.Add("Street");
            if (sender.Zip <= 0) missing.Add("Zip");
            if (string.IsNullOrWhiteSpace(sender.City)) missing.Add("City");
            if (missing.Count > 0)
            {
                response.Errors.Add(new BarcodeError("E1004", Text("E1004", string.Join(", ", missing))));
            }
            if (response.HasErrors())
            {
                return response;
            }
            response.IdentCode = NewIdentCode(codes.First(c => BasicServices.Contains(c)));
            response.LabelBinaryData = LabelDrawing.Draw(sender, request, codes, response.IdentCode, LabelLayout, ImageFileType, ImageResolution);
            return response;
        }

        // Adds the request's errors and warnings to the response and returns its non-empty service codes.
        List<string> Check(BarcodeLabelRequest request, ValidationResponse response)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                response.Errors.Add(new BarcodeError("E1001", Text("E1001")));
            }
            if (string.IsNullOrWhiteSpace(FrankingLicense))
            {
                response.Errors.Add(new BarcodeError("E1002", Text("E1002")));
            }
            if (!Layouts.Contains(LabelLayout))
            {
                response.Errors.Add(new BarcodeError("E1008", Text("E1008", LabelLayout)));
            }
            if (!FileTypes.Contains(ImageFileType))
            {
                response.Errors.Add(new BarcodeError("E1009", Text("E1009", ImageFileType)));
            }

            RecipientAddress address = request.Address ?? new RecipientAddress();
            var missing = new List<string>();
            if (string.IsNullOrWhiteSpace(address.Name1)) missing.Add("Name1");
            if (string.IsNullOrWhiteSpace(address.Street)) missing.Add("Street");
            if (string.IsNullOrWhiteSpace(address.Zip)) missing.Add("Zip");
            if (string.IsNullOrWhiteSpace(address.City)) missing.Add("City");
            if (missing.Count > 0)
            {
                response.Errors.Add(new BarcodeError("E1003", Text("E1003", string.Join(", ", missing))));
            }

            if (request.ServiceCodes.Any(string.IsNullOrWhiteSpace))
            {
                response.Warnings.Add(new BarcodeWarning("W2001", Text("W2001")));
            }
            List<string> codes = request.ServiceCodes.Where(c => !string.IsNullOrWhiteSpace(c)).ToList();
            foreach (string code in codes.Where(c => !BasicServices.Contains(c) && !AdditionalServices.Contains(c) && !DeliveryInstructions.Contains(c)))
            {
                response.Errors.Add(new BarcodeError("E1005", Text("E1005", code)));
            }
            if (codes.Count(c => BasicServices.Contains(c)) != 1)
            {
                response.Errors.Add(new BarcodeError("E1006", Text("E1006", string.Join(" ", codes))));
            }
            foreach (string code in codes.Where(c => DeliveryInstructions.Contains(c)))
            {
                bool given = code == "ZAW3213" ? !string.IsNullOrWhiteSpace(address.Phone)
                    : code == "ZAW3217" ? request.DeliveryDate.Date >= DateTime.Today
                    : code == "ZAW3218" ? request.ParcelNo > 0 && request.ParcelNo <= request.ParcelTotal
                    : !string.IsNullOrWhiteSpace(request.DeliveryPlace);
                if (!given)
                {
                    response.Errors.Add(new BarcodeError("E1007", Text("E1007", code)));
                }
            }
            return codes;
        }

        string Text(string code, params object[] args)
        {
            int language = Enum.IsDefined(typeof(Language), Language) ? (int)Language : (int)Language.DE;
            return string.Format(Texts[code][language - 1], args);
        }

        // 18 digits: 99 (stand-in), the basic service, the licence's last 8 digits and a serial number.
        string NewIdentCode(string basicService)
        {
            string licence = new string(FrankingLicense.Where(char.IsDigit).ToArray()).PadLeft(8, '0');
            int number = Interlocked.Increment(ref serial) % 1000000;
            return "99" + (Array.IndexOf(BasicServices, basicService) + 1).ToString("00")
                + licence.Substring(licence.Length - 8) + number.ToString("000000");
        }
    }
}
