using PostLogistics.WebServiceBarcode.Client;
using PostLogistics.WebServiceBarcode.Client.Messages;
using PostLogistics.WebServiceBarcode.Client.ServiceReference;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ServiceModel;

namespace lorrodex
{
    /// <summary>
    /// Wrapper pour le webservice Barcode
    /// </summary>
    public class BarcodeWrapper
    {
        /// <summary>
        /// Constructeur par défaut
        /// Valors des propriétés par défaut
        /// <para> Langue de l'utilisateur : DE</para>
        /// <para> Username et Password : vides</para>
        /// <para> Layout : A6</para>
        /// <para> Type de fichier : PDF</para>
        /// <para> Service : ECO</para>
        /// </summary>
        public BarcodeWrapper()
        {
            // Property initializers run before the constructor body, so UserLanguage is already 3
            // here and the service starts with that language.
            service = new BarcodeWebService((Language)UserLanguage, false);
            sender = new SenderAddress();
            // PersonallyAddressed is set only here and is never exposed as a property, so every
            // request made by this wrapper has a personally addressed recipient.
            recipient = new RecipientAddress { PersonallyAddressed = true };
        }

        /// <summary>
        /// Constructeur avec initialisation de la langue du webservice
        /// </summary>
        /// <param name="language">Langue de l'utilisateur</param>
        public BarcodeWrapper(int language)
        {
            // The language must be assigned before the service is created, because the service
            // takes its language from UserLanguage at construction.
            UserLanguage = language;
            service = new BarcodeWebService((Language)UserLanguage, false);
            sender = new SenderAddress();
            recipient = new RecipientAddress { PersonallyAddressed = true };
        }

        #region Properties
        /// <summary>
        /// Licence client pour le webService
        /// </summary>
        private string _frankingLicense = string.Empty;

        /// <summary>
        /// Valeur de la licence client pour le webService
        /// </summary>
        public string FrankingLicense
        {
            get
            {
                return _frankingLicense;
            }
            set
            {
                // Like every string setter in this class, this calls Trim on the value, so
                // assigning null throws a NullReferenceException instead of storing null.
                _frankingLicense = value.Trim();
            }
        }

        /// <summary>
        /// Login de l'utilisateur pour le webService
        /// </summary>
        public string UserName
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Mot de passe pour le webService
        /// </summary>
        public string Password
        {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Langue de l'utilisateur
        /// <para> 1 : Français</para>
        /// <para> 2 : Italien</para>
        /// <para> 3 : Allemand</para>
        /// <para> 4 : Anglais</para>
        /// </summary>
        public int UserLanguage
        {
            get;
            set;
        } = 3;


        /// <summary>
        /// EndpointAddress du service WCF
        /// </summary>
        private string _endPointAddress = string.Empty;

        /// <summary>
        /// EndpointAddress du service WCF
        /// </summary>
        public string EndPointAddress
        {
            get
            {
                return _endPointAddress;
            }
            set
            {
                _endPointAddress = value.Trim();
            }
        }

        #region numéro suivi postal - PARAMÈTRES nécessaires pour l'impression de l'étiquette 
        /// <summary>
        /// Format d'impression de l'étiquette d'expédition
        /// </summary>
        private string _layout = "A6";

        /// <summary>
        /// Format d'impression de l'étiquette d'expédition
        /// </summary>
        public string Layout
        {
            get
            {
                return _layout;
            }
            set
            {
                _layout = value.Trim();
            }
        }

        /// <summary>
        /// Type de fichier de l'étiquette d'expédition
        /// </summary>
        private string _fileType = "PDF";
        /// <summary>
        /// Type de fichier de l'étiquette d'expédition
        /// </summary>
        public string FileType
        {
            get
            {
                return _fileType;
            }
            set
            {
                _fileType = value.Trim();
            }
        }
        #endregion

        #region Prestation de base - PARAMÈTRES nécessaires à des fins d'élaboration de devis
        /// <summary>
        /// Service de base
        /// </summary>
        private string _basicService = "ECO";
        /// <summary>
        /// Service de base
        /// </summary>
        public string BasicService
        {
            get
            {
                return _basicService;
            }
            set
            {
                _basicService = value.Trim();
            }
        }

        /// <summary>
        /// Poids de l'envoi
        /// </summary>
        public float Weight { get; set; }

        /// <summary>
        /// Poids de l'envoi sous forme de chaîne
        /// </summary>
        public string WeightAsString
        {
            set
            {
                // float.Parse uses the current culture, so "1.5" and "1,5" are read differently
                // depending on the machine's settings. Text that is not a number throws a
                // FormatException to the caller.
                Weight = float.Parse(value);
            }
        }

        #region Tables "AdditionalService" et "AdditionalServicePrice"
        /// <summary>
        /// Suppléemetn de service 1
        /// </summary>
        private string _additionalService1 = string.Empty;

        /// <summary>
        /// Suppléemetn de service 1
        /// </summary>
        public string AdditionalService1
        {
            get
            {
                return _additionalService1;
            }
            set
            {
                _additionalService1 = value.Trim();
            }
        }

        /// <summary>
        /// Suppléemetn de service 2
        /// </summary>
        private string _additionalService2 = string.Empty;

        /// <summary>
        /// Suppléemetn de service 2
        /// </summary>
        public string AdditionalService2
        {
            get
            {
                return _additionalService2;
            }
            set
            {
                _additionalService2 = value.Trim();
            }
        }

        /// <summary>
        /// Prix supplément de service
        /// </summary>
        public float AdditionalServicePrice { get; set; }

        /// <summary>
        /// Prix supplément de service sous forme de chaîne
        /// </summary>
        public string AdditionalServicePriceAsString
        {
            set
            {
                // This is parsed with the current culture in the same way as WeightAsString, and
                // any FormatException is not caught here.
                AdditionalServicePrice = float.Parse(value);
            }
        }
        #endregion

        #region Instructions de livraison - Non applicable pour les LSI suisses
        /// <summary>
        /// Instructions de livraison
        /// </summary>
        private string _deliveryInstruction = string.Empty;

        /// <summary>
        /// Instructions de livraison
        /// </summary>
        public string DeliveryInstruction
        {
            get
            {
                return _deliveryInstruction;
            }
            set
            {
                _deliveryInstruction = value.Trim();
            }
        }

        /// <summary>
        /// Numéro de téléphone pour les instructions de livraison.
        /// </summary>
        private string _deliveryInstructionPhone = string.Empty;
        /// <summary>
        /// Numéro de téléphone pour les instructions de livraison.
        /// </summary>
        public string DeliveryInstructionPhone
        {
            get
            {
                return _deliveryInstructionPhone;
            }
            set
            {
                _deliveryInstructionPhone = value.Trim();
            }
        }

        /// <summary>
        /// Numéro du paquet
        /// </summary>
        public int DeliveryInstructionParcelNo { get; set; }
        /// <summary>
        /// Date de livraison
        /// </summary>
        public DateTime DeliveryInstructionDate { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Nombre de paquet
        /// </summary>
        public int DeliveryInstructionParcelTotal { get; set; }

        /// <summary>
        /// Lieu de dépôt des paquets.
        /// </summary>
        private string _deliveryInstructionDeliveryPlace = string.Empty;

        /// <summary>
        /// Lieu de dépôt des paquets.
        /// </summary>
        public string DeliveryInstructionDeliveryPlace
        {
            get
            {
                return _deliveryInstructionDeliveryPlace;
            }
            set
            {
                _deliveryInstructionDeliveryPlace = value.Trim();
            }
        }

        /// <summary>
        /// Numéro du paquet sous forme de chaîne
        /// </summary>
        public string DeliveryInstructionParcelNoString
        {
            set
            {
                // int.Parse throws on empty or non-numeric text. Unlike SenderZip, empty text is
                // not mapped to 0.
                DeliveryInstructionParcelNo = int.Parse(value);
            }
        }

        /// <summary>
        /// Nombre de paquet sous forme de chaîne
        /// </summary>
        public string DeliveryInstructionParcelTotalString
        {
            set
            {
                DeliveryInstructionParcelTotal = int.Parse(value);
            }
        }

        #endregion

        #endregion

        #region Expéditeur
        /// <summary>
        /// Ville
        /// </summary>
        public string SenderCity
        {
            get
            {
                return sender.City;
            }
            set
            {
                // The value is cut to 25 characters first and trimmed afterwards, so the stored
                // text can be shorter than 25. For example, "Rue de la Gare 12" followed by 10
                // spaces is 27 characters, becomes 25, and then trims to 17.
                sender.City = value.Substring(0, Math.Min(value.Length, 25)).Trim();
            }
        }

        /// <summary>
        /// Pays
        /// </summary>
        public string SenderCountry
        {
            get
            {
                return sender.Country;
            }
            set
            {
                // Only the first two characters are kept, so "CHE" is stored as "CH".
                sender.Country = value.Substring(0, Math.Min(value.Length, 2)).Trim();
            }
        }

        /// <summary>
        /// Nom 1
        /// </summary>
        public string SenderNameLine1
        {
            get
            {
                return sender.Name1;
            }
            set
            {
                sender.Name1 = value.Substring(0, Math.Min(value.Length, 25)).Trim();
            }
        }

        /// <summary>
        /// Nom 2
        /// </summary>
        public string SenderNameLine2
        {
            get
            {
                return sender.Name2;
            }
            set
            {
                sender.Name2 = value.Substring(0, Math.Min(value.Length, 25)).Trim();
            }
        }

        /// <summary>
        /// Boite postale
        /// </summary>
        public string SenderPoBox
        {
            get
            {
                return sender.POBox;
            }
            set
            {
                sender.POBox = value.Substring(0, Math.Min(value.Length, 25)).Trim();
            }
        }

        /// <summary>
        /// Rue
        /// </summary>
        public string SenderStreet
        {
            get
            {
                return sender.Street;
            }
            set
            {
                sender.Street = value.Substring(0, Math.Min(value.Length, 25)).Trim();
            }
        }

        /// <summary>
        /// NPA
        /// </summary>
        public string SenderZip
        {
            get
            {
                // The ZIP is numeric on the sender, so a zero-padded value read back loses its
                // leading zeros, and an unset ZIP reads back as "0".
                return sender.Zip.ToString();
            }
            set
            {
                // Empty or null text is stored as 0. Otherwise only the first 6 characters are
                // parsed, so "1234567" becomes 123456, and any non-digit text throws a
                // FormatException.
                sender.Zip = string.IsNullOrEmpty(value) ? 0 : long.Parse(value.Substring(0, Math.Min(value.Length, 6)).Trim());
            }
        }

        /// <summary>
        /// Logo
        /// </summary>
        public byte[] SenderLogo
        {
            get
            {
                return sender.Logo;
            }
            set
            {
                sender.Logo = value;
            }
        }

        /// <summary>
        /// Format du logo
        /// </summary>
        public string SenderLogoFormat
        {
            get
            {
                return sender.LogoFormat;
            }
            set
            {
                // The format code is limited to 3 characters, so "JPEG" becomes "JPE".
                sender.LogoFormat = value.Substring(0, Math.Min(value.Length, 3)).Trim();
            }
        }

        #endregion

        #region Destinataire
        /// <summary>
        /// Ville
        /// </summary>
        public string RecipientCity
        {
            get
            {
                return recipient.City;
            }
            set
            {
                recipient.City = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Pays
        /// </summary>
        public string RecipientCountry
        {
            get
            {
                return recipient.Country;
            }
            set
            {
                recipient.Country = value.Substring(0, Math.Min(value.Length, 2)).Trim();
            }
        }

        /// <summary>
        /// Email
        /// </summary>
        public string RecipientEmail
        {
            get
            {
                return recipient.Email;
            }
            set
            {
                // The limit is 160 characters here, while the phone fields above and below allow
                // 20 and the name and address fields allow 35.
                recipient.Email = value.Substring(0, Math.Min(value.Length, 160)).Trim();
            }
        }

        /// <summary>
        /// Numéro mobile
        /// </summary>
        public string RecipientMobile
        {
            get
            {
                return recipient.Mobile;
            }
            set
            {
                recipient.Mobile = value.Substring(0, Math.Min(value.Length, 20)).Trim();
            }
        }

        /// <summary>
        /// Nom 1
        /// </summary>
        public string RecipientNameLine1
        {
            get
            {
                return recipient.Name1;
            }
            set
            {
                recipient.Name1 = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Nom 2
        /// </summary>
        public string RecipientNameLine2
        {
            get
            {
                return recipient.Name2;
            }
            set
            {
                recipient.Name2 = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Nom 3
        /// </summary>
        public string RecipientNameLine3
        {
            get
            {
                return recipient.Name3;
            }
            set
            {
                recipient.Name3 = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Adresse suffixe
        /// </summary>
        public string RecipientAddressSuffix
        {
            get
            {
                return recipient.AddressSuffix;
            }
            set
            {
                recipient.AddressSuffix = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Numéro de téléphone
        /// </summary>
        public string RecipientPhone
        {
            get
            {
                return recipient.Phone;
            }
            set
            {
                recipient.Phone = value.Substring(0, Math.Min(value.Length, 20)).Trim();
            }
        }

        /// <summary>
        /// Boite postale
        /// </summary>
        public string RecipientPoBox
        {
            get
            {
                return recipient.POBox;
            }
            set
            {
                recipient.POBox = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Rue
        /// </summary>
        public string RecipientStreet
        {
            get
            {
                return recipient.Street;
            }
            set
            {
                recipient.Street = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// Titre
        /// </summary>
        public string RecipientTitle
        {
            get
            {
                return recipient.Title;
            }
            set
            {
                recipient.Title = value.Substring(0, Math.Min(value.Length, 35)).Trim();
            }
        }

        /// <summary>
        /// NPA
        /// </summary>
        public string RecipientZip
        {
            get
            {
                return recipient.Zip;
            }
            set
            {
                // The recipient ZIP stays text up to 10 characters, unlike the numeric sender ZIP,
                // so leading zeros and letters are kept.
                recipient.Zip = value.Substring(0, Math.Min(value.Length, 10)).Trim();
            }
        }

        #endregion
        #endregion

        #region Member variables

        #region Messages
        /// <summary>
        /// Liste des erreurs
        /// </summary>
        private readonly List<BarcodeError> _errors = new List<BarcodeError>();

        /// <summary>
        /// Liste des exceptions
        /// </summary>
        private readonly List<BarcodeMessage> _exceptions = new List<BarcodeMessage>();

        /// <summary>
        /// Liste des avertissements
        /// </summary>
        private readonly List<BarcodeWarning> _warnings = new List<BarcodeWarning>();
        #endregion

        /// <summary>
        /// Indique si la méthode Validate a été appelé.
        /// </summary>
        private bool _calledValidate;

        /// <summary>
        /// Adresse de l'envoyeur
        /// </summary>
        private readonly SenderAddress sender;

        /// <summary>
        /// Adresse du destinataire
        /// </summary>
        private readonly RecipientAddress recipient;

        /// <summary>
        /// Service web
        /// </summary>
        private readonly BarcodeWebService service;

        /// <summary>
        /// Demande
        /// </summary>
        private BarcodeLabelRequest labelRequest;

        #endregion

        #region Valeurs du web service

        /// <summary>
        /// Indique si le builder du service a réussi.
        /// </summary>
        public bool IsServiceBuild { get; private set; }

        /// <summary>
        /// Indique si la validation a aboutie.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Récupère les données binaires.
        /// </summary>
        public byte[] BinaryLabel { get; private set; }

        /// <summary>
        /// Récupère identCode.
        /// </summary>
        public string IdentCode { get; private set; }
        #endregion

        #region Save BinaryLabel
        /// <summary>
        /// Sauvegarde BinaryLabel dans un fichier.
        /// </summary>
        /// <param name="path">chemin</param>
        /// <param name="filename">nom du fichier</param>
        /// <param name="extension">extension du fichier</param>
        /// <returns>Vrai saugegardé</returns>
        public bool SaveBinaryLabelAsFile(string path, string filename, string extension)
        {
            Log("SaveBinaryLabelAsFile");

            // The path must not be empty. An empty path would reach CreateDirectory and then
            // Substring on a zero-length string, and both of those throw.
            path = path.Trim();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // A separator is added only when the path does not already end with one. For example,
            // "C:\labels" becomes "C:\labels\", while "C:\labels/" is left unchanged.
            if (!(new[] { "\\", "/" }).Contains(path.Substring(path.Length - 1, 1)))
            {
                path += Path.DirectorySeparatorChar;
            }

            // The extension is given without a leading dot. Passing ".pdf" would produce
            // "name..pdf".
            var fullPath = path + filename + "." + extension;

            Log(" ==> FullPath : " + fullPath);
            Log(" ==> BinaryLabel : " + (BinaryLabel?.Length.ToString() ?? "NULL"));
            // When there is no label data, nothing is written at all.
            if (BinaryLabel != null)
                File.WriteAllBytes(fullPath, BinaryLabel);
            // The result reports whether the label was written and the file exists at that path.
            // If BinaryLabel is null, false is returned even when a file was already there.
            return BinaryLabel != null && File.Exists(fullPath);
        }

        #endregion

        #region Add additionnal method
        /// <summary>
        /// Add an additionnal service
        /// </summary>
        /// <param name="service"></param>
        private void AddAdditionalService(string service)
        {
            // A blank code is skipped so that no empty service code is sent to the request.
            if (service != string.Empty)
            {
                labelRequest.AddServiceCode(service);
            }
        }

        /// <summary>
        /// Add an additionnal delivery instruction
        /// </summary>
        /// <param name="di">Delivery instruction</param>
        private void AddDeliveryInstruction(string di)
        {
            if (di == string.Empty)
            {
                return;
            }

            // The code is always added first. Extra request fields are filled only for the four
            // codes handled in the switch, and any other code is added without data.
            labelRequest.AddServiceCode(di);

            switch (di)
            {
                case "ZAW3213":
                    if (DeliveryInstructionPhone != string.Empty)
                    {
                        // The phone number replaces the recipient's phone only when a
                        // delivery-instruction phone was given. Otherwise the phone set through
                        // RecipientPhone is kept.
                        recipient.Phone = DeliveryInstructionPhone;
                    }
                    break;

                case "ZAW3217":
                    // If DeliveryInstructionDate was never set, DateTime.MinValue is what gets
                    // sent.
                    labelRequest.DeliveryDate = DeliveryInstructionDate;
                    break;

                case "ZAW3218":
                    // The parcel number and parcel total are sent as set. When they are left
                    // unset, both are 0.
                    labelRequest.ParcelNo = DeliveryInstructionParcelNo;
                    labelRequest.ParcelTotal = DeliveryInstructionParcelTotal;
                    break;

                case "ZAW3219":
                    labelRequest.DeliveryPlace = _deliveryInstructionDeliveryPlace;
                    break;
            }

        }
        #endregion

        #region Manage errors
        /// <summary>
        /// Managage Exceptions !
        /// </summary>
        /// <param name="ex"></param>
        private void ManageErrors(Exception ex)
        {
            // Each level of the exception chain becomes its own entry, outermost first. An
            // exception with two nested inner exceptions therefore adds three entries.
            BarcodeMessage barcodeMessage = new BarcodeMessage("Exception : " + ex.Message, ex.StackTrace);
            _exceptions.Add(barcodeMessage);

            if (ex.InnerException != null)
            {
                ManageErrors(ex.InnerException);
            }
        }
        #endregion

        #region Build service - BuildService()
        /// <summary>
        /// Méthode pour intialiser le service
        /// </summary>
        private void BuildServiceForList()
        {
            try
            {
                // The flag is set to true before the assignments run. An exception in any of them
                // resets it to false in the catch block.
                IsServiceBuild = true;

                service.Language = (Language)UserLanguage;
                service.UserName = UserName;
                service.Password = Password;
                service.FrankingLicense = FrankingLicense;
                // The endpoint is replaced only when one was given. An empty value keeps whatever
                // endpoint the service already has.
                if (EndPointAddress != string.Empty)
                {
                    service.EndpointAddress = new EndpointAddress(EndPointAddress);
                }
            }
            catch (Exception ex)
            {
                IsServiceBuild = false;
                ManageErrors(ex);
            }
        }

        /// <summary>
        /// Méthode pour initialiser le service et mettre en place les variables.
        /// </summary>
        public void BuildService()
        {
            try
            {
                // Credentials and language are copied from the properties each time, so changes
                // made after construction take effect only once this method runs.
                service.Language = (Language)UserLanguage;
                service.UserName = UserName;
                service.Password = Password;
                service.FrankingLicense = FrankingLicense;
                if (EndPointAddress != string.Empty)
                {
                    service.EndpointAddress = new EndpointAddress(EndPointAddress);
                }
                #region Param. LSI
                service.LabelLayout = Layout;
                service.ImageFileType = FileType;
                // The resolution is set only for ZPL2. For any other file type the service's own
                // value is left as it is.
                if (service.ImageFileType == "ZPL2")
                {
                    service.ImageResolution = 200;
                }
                #endregion;

                #region Valeurs LabelRequest
                // A fresh request is created on every call, which drops any service codes and
                // delivery fields added by an earlier build.
                labelRequest = service.CreateLabelRequest();

                // This must run before the address is attached. If Name1 is null, the Trim call
                // throws, and that exception is caught below and marks the build as failed.
                CheckRecipientName();
                labelRequest.Address = recipient;

                // Each space-separated token becomes one service code, so "ECO SI" adds two codes.
                // Consecutive spaces produce empty tokens, and those are passed on as they are.
                var basicservices = BasicService.Split(' ');
                foreach (var bservice in basicservices)
                {
                    labelRequest.AddServiceCode(bservice);
                }

                //Services complémentaires.
                AddAdditionalService(AdditionalService1);
                //L'impression d'une adresse au dos ne peut correspondre au format A7.
                if (Layout != "A7")
                {
                    // The second additional service is added only for the A6 layout with a single
                    // basic service. A7 never gets it or any delivery instruction.
                    if (Layout == "A6" && basicservices.Length < 2)
                    {
                        AddAdditionalService(AdditionalService2);
                    }
                    //Instructions de livraison
                    AddDeliveryInstruction(DeliveryInstruction);
                }
                #endregion;

                // The flag becomes true only after every step has succeeded. Any exception before
                // this point leaves it false.
                IsServiceBuild = true;
            }
            catch (Exception ex)
            {
                IsServiceBuild = false;
                ManageErrors(ex);
            }
            // This line is logged whether the build succeeded or failed. The details of a failure
            // are kept in the exception list, not in the log.
            Log("BuildService : " + IsServiceBuild.ToString());
        }
        #endregion

        #region Validation - Validate()
        /// <summary>
        /// Méthode pour valider les envoi.
        /// </summary>
        public void Validate()
        {
            // The flag is set before anything can fail. After one call, BuildLabel never validates
            // again, even if that validation failed or properties were changed afterwards.
            _calledValidate = true;

            if (!IsServiceBuild)
            {
                // If this build fails, the call below runs with a request that is null or left
                // over from an earlier build. The exception that follows is caught and sets
                // IsValid to false.
                BuildService();
            }
            try
            {
                ValidationResponse response = service.ValidateCombination(labelRequest);

                if (!response.HasErrors())
                {
                    IsValid = true;
                }
                else
                {
                    IsValid = false;

                    // Errors are appended to the list and never cleared, so repeated calls on the
                    // same instance accumulate messages.
                    foreach (var error in response.GetErrors())
                    {
                        _errors.Add(error);
                    }
                }

                if (response.HasWarnings())
                {
                    foreach (var warning in response.GetWarnings())
                    {
                        _warnings.Add(warning);
                    }
                }
            }
            catch (Exception ex)
            {
                IsValid = false;
                ManageErrors(ex);
            }

            // The logged value reflects this call only. Errors and warnings from earlier calls are
            // still present in their lists.
            Log("Validate : " + IsValid.ToString());
        }
        #endregion

        #region Générer une étiquette - BuildLabel()
        /// <summary>
        /// Générer une étiquette
        /// </summary>
        public void BuildLabel()
        {
            Log("BuildLabel");

            // The order matters: the service is built first, then validated, because Validate
            // needs the label request that BuildService creates.
            if (!IsServiceBuild)
            {
                Log(" ==> BuildService()");
                BuildService();
            }
            // Validation runs at most once per instance. A later BuildLabel call reuses the
            // IsValid result from the first validation.
            if (!_calledValidate)
            {
                Log(" ==> Validate()");
                Validate();
            }

            // When validation fails, nothing is generated. BinaryLabel and IdentCode keep their
            // previous values, which are null if no label was ever produced.
            if (IsValid)
            {
                try
                {
                    Log(" ==> service.GenerateLabel(sender, labelRequest)");

                    Log(" ==> Sender :");
                    Log("     Name1  : " + sender.Name1);
                    Log("     Name2  : " + sender.Name2);
                    Log("     POBox  : " + sender.POBox);
                    Log("     Street : " + sender.Street);
                    Log("     ZIP    : " + sender.Zip.ToString());
                    Log("     City   : " + sender.City);

                    BarcodeLabelResponse response = service.GenerateLabel(sender, labelRequest);

                    Log(" ==> response : " + response);

                    if (!response.HasErrors())
                    {
                        Log(" ==> Get BinaryLabel");
                        BinaryLabel = response.LabelBinaryData;
                        // Calling ToString on a byte array logs only its type name, not its
                        // content or length.
                        Log(" ==> binaryLabel : " + BinaryLabel?.ToString());
                        Log(" ==> Get IdentCode");
                        IdentCode = response.IdentCode;
                        Log(" ==> IdentCode : " + IdentCode);
                    }
                    else
                    {
                        Log(" ==> response.HasErrors() : " + bool.TrueString);
                        foreach (var error in response.GetErrors())
                        {
                            _errors.Add(error);
                        }
                    }
                    // Warnings are collected even when the response has errors, so HasWarnings can
                    // be true for a failed label.
                    if (response.HasWarnings())
                    {
                        foreach (var warning in response.GetWarnings())
                        {
                            _warnings.Add(warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log(" ==> Contains Exceptions : " + bool.TrueString);
                    // Every level of the exception chain is logged, outermost first, and then
                    // recorded in the same order by ManageErrors.
                    for (var tempex = ex; tempex != null; tempex = tempex.InnerException)
                    {
                        Log(tempex.Message);
                    }
                    
                    ManageErrors(ex);
                }
            }
        }

        /// <summary>
        /// Vérifier si le nom du destinataire est vide
        /// </summary>
        private void CheckRecipientName()
        {
            // If Name1 is blank, Name2 moves up to take its place and Name2 is cleared. For
            // example, "" and "Dupont SA" become "Dupont SA" and "". Name2 must not be null here.
            if (string.IsNullOrEmpty(recipient.Name1.Trim()))
            {
                recipient.Name1 = recipient.Name2.Trim();
                recipient.Name2 = string.Empty;
            }
        }

        #endregion

        #region Messages
        /// <summary>
        /// Indique si des erreurs ont été rencontrées
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _errors.Count > 0;
            }
        }

        /// <summary>
        /// Indique si des exceptions ont été rencontrées
        /// </summary>
        public bool HasExceptions
        {
            get
            {
                return _exceptions.Count > 0;
            }
        }

        /// <summary>
        /// Indique si des avertissements ont été rencontrés
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                return _warnings.Count > 0;
            }
        }

        /// <summary>
        /// Getter pour récupérer la liste des erreurs
        /// </summary>
        /// <returns>Liste de messages</returns>
        public string GetErrors()
        {
            return GetListMessageType(_errors);
        }

        /// <summary>
        /// Getter pour récupérer la liste des avertissements
        /// </summary>
        /// <returns>Liste de messages</returns>
        public string GetWarnings()
        {
            return GetListMessageType(_warnings);
        }

        /// <summary>
        /// Getter pour récupérer la liste des Exceptions
        /// </summary>
        /// <returns>Liste de messages</returns>
        public string GetExceptions()
        {
            return GetListMessageType(_exceptions);
        }

        /// <summary>
        /// Méthode brossage pour les erreurs
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        private string GetListMessageType<T>(IEnumerable<T> lst) where T : BarcodeMessage
        {
            StringBuilder s = new StringBuilder();
            foreach (T line in lst)
            {
                // Each message takes three lines: its code, its text, then a blank line. An empty
                // list gives an empty string.
                s.AppendLine(line.Code);
                s.AppendLine(line.Message);
                s.AppendLine();
            }
            return s.ToString();
        }
        #endregion

        #region Logging

        /// <summary>
        /// Log utilisé en interne pour automatisation.
        /// </summary>
        public long IsLogLong
        {
            set
            {
                // Any nonzero value turns logging on. Unlike IsLog, this does not choose a file
                // name, so Log later picks one ending in "_s_log.txt".
                _isLog = value != 0;
            }
        }

        /// <summary>
        /// Logging lors de l'utilisation du livrarie.
        /// </summary>
        private bool _isLog;

        /// <summary>
        /// Active / Désactive le logging
        /// </summary>
        public bool IsLog
        {
            get
            {
                return _isLog;
            }
            set
            {
                _isLog = value;
                // Every assignment starts a new file name stamped to the second. Setting IsLog
                // twice within the same second reuses the same file.
                _logFilename = DateTime.Now.ToString("yyyyMMddHHmmss") + "_log.txt";
            }
        }

        /// <summary>
        /// Nom du fichier log
        /// </summary>
        private string _logFilename = string.Empty;

        /// <summary>
        /// Chemin du fichier log
        /// </summary>
        public string LogFolder { get; set; }

        /// <summary>
        /// Loging
        /// </summary>
        /// <param name="content">contenu à écrire.</param>
        private void Log(string content)
        {
            if (!IsLog)
            {
                return;
            }


            string lo = content;
            if (string.IsNullOrEmpty(LogFolder))
            {
                // LogFolder is joined to the file name without adding a separator, so a custom
                // folder has to end with a separator (a backslash on Windows).
                LogFolder = Path.DirectorySeparatorChar == '\\' ? @"c:\temp\" : Path.GetTempPath();
            }
            if (!Directory.Exists(LogFolder))
            {
                Directory.CreateDirectory(LogFolder);
            }

            if (string.IsNullOrEmpty(_logFilename))
            {
                // This name is used only when logging was turned on without going through the
                // IsLog setter, for example through IsLogLong.
                _logFilename = DateTime.Now.ToString("yyyyMMddHHmmss") + "_s_log.txt";
            }

            if (File.Exists(LogFolder + _logFilename))
            {
                // The whole file is read and rewritten on every call, with entries separated by
                // CRLF. The cost of each write grows with the size of the log.
                lo = File.ReadAllText(LogFolder + _logFilename) + "\r\n" + content;
            }

            File.WriteAllText(LogFolder + _logFilename, lo);
        }
        #endregion
    }
}
