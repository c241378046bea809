namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using DataContracts;

    /// <summary>
    /// Base contract for all contract types
    /// </summary>
    [DataContract]
    [KnownType(typeof(AlvierContractDTO))]
    [XmlInclude(typeof(AlvierContractDTO))]
    [KnownType(typeof(AvaloqContractDTO))]
    [XmlInclude(typeof(AvaloqContractDTO))]
    [KnownType(typeof(EvvizaNetContractDTO))]
    [XmlInclude(typeof(EvvizaNetContractDTO))]
    [KnownType(typeof(SellazaEBankingEMatrixContractDTO))]
    [XmlInclude(typeof(SellazaEBankingEMatrixContractDTO))]
    [KnownType(typeof(SellazaEBankingHwTokenContractDTO))]
    [XmlInclude(typeof(SellazaEBankingHwTokenContractDTO))]
    [KnownType(typeof(SellazaEBankingSoftCertContractDTO))]
    [XmlInclude(typeof(SellazaEBankingSoftCertContractDTO))]
    [KnownType(typeof(SellazaEBankingStandardContractDTO))]
    [XmlInclude(typeof(SellazaEBankingStandardContractDTO))]
    [KnownType(typeof(CyberIbisContractDTO))]
    [XmlInclude(typeof(CyberIbisContractDTO))]
    [KnownType(typeof(DataLinkContractDTO))]
    [XmlInclude(typeof(DataLinkContractDTO))]
    [KnownType(typeof(DirectNetContractDTO))]
    [XmlInclude(typeof(DirectNetContractDTO))]
    [KnownType(typeof(EbicsStandardContractDTO))]
    [XmlInclude(typeof(EbicsStandardContractDTO))]
    [KnownType(typeof(EbicsCertificateContractDTO))]
    [XmlInclude(typeof(EbicsCertificateContractDTO))]
    [KnownType(typeof(EFinanceContractDTO))]
    [XmlInclude(typeof(EFinanceContractDTO))]
    [KnownType(typeof(FinnovaSoftCertContractDTO))]
    [XmlInclude(typeof(FinnovaSoftCertContractDTO))]
    [KnownType(typeof(FinnovaStandardContractDTO))]
    [XmlInclude(typeof(FinnovaStandardContractDTO))]
    [KnownType(typeof(AlsariaContractDTO))]
    [XmlInclude(typeof(AlsariaContractDTO))]
    [KnownType(typeof(InterSysContractDTO))]
    [XmlInclude(typeof(InterSysContractDTO))]
    [KnownType(typeof(MbsipContractDTO))]
    [XmlInclude(typeof(MbsipContractDTO))]
    [KnownType(typeof(OnbaContractDTO))]
    [XmlInclude(typeof(OnbaContractDTO))]
    [KnownType(typeof(PayNetContractDTO))]
    [XmlInclude(typeof(PayNetContractDTO))]
    [KnownType(typeof(Sbs5ContractDTO))]
    [XmlInclude(typeof(Sbs5ContractDTO))]
    [KnownType(typeof(SobacoContractDTO))]
    [XmlInclude(typeof(SobacoContractDTO))]
    [KnownType(typeof(UbsOfxContractDTO))]
    [XmlInclude(typeof(UbsOfxContractDTO))]
    [KnownType(typeof(YellowBillContractDTO))]
    [XmlInclude(typeof(YellowBillContractDTO))]
    public abstract class ContractBaseDTO
    {
        /// <summary>
        /// Hairy implementation of visitor pattern.
        /// </summary>
        /// <typeparam name="T">
        /// One of IBankService, ICorporateService, IIndividualService
        /// </typeparam>
        /// <param name="v">
        /// Bank service or WS proxy
        /// </param>
        /// <returns>
        /// --
        /// </returns>
        public abstract T Accept<T>(IContractVisitor<T> v);

        /// <summary>
        /// Gets or sets the correspondent service contract instance
        /// </summary>
        public ContractDetailDTO Contract { get; set; }

        /// <summary>
        /// Initializes a new instance of the ContractBaseDTO class.
        /// </summary>
        protected ContractBaseDTO()
        {
            // Contract stays null until a caller sets it, so GetUniqueNumber on a record built
            // this way throws until a contract detail is attached.
            this.Contract = null;
        }

        /// <summary>
        /// Initializes a new instance of the ContractBaseDTO class.
        /// </summary>
        /// <param name="c">Service contract reference</param>
        protected ContractBaseDTO(ContractDetailDTO c)
        {
            // The contract detail is stored by reference and may be null; GetUniqueNumber in this
            // class and in the eFinance record dereferences it.
            this.Contract = c;
        }

        /// <summary>
        /// Gets a unique number of the contract in contract details if any
        /// </summary>
        /// <returns>Unique number to identify customer</returns>
        public virtual string GetUniqueNumber()
        {
            // Throws if Contract is null. DataLink and EBICS records override this and never read
            // Contract.
            return this.Contract.Number;
        }

        /// <summary>
        /// Merger tool, which deserializes inernal or external content
        /// and merges it into the correspondent object
        /// </summary>
        /// <param name="source">
        /// External or internal content of contract
        /// </param>
        /// <returns>
        /// Created contract object
        /// </returns>
        public static ContractBaseDTO FromString(string source)
        {
            // just to make this function safe
            if (string.IsNullOrWhiteSpace(source))
            {
                // Null, empty or whitespace-only input yields null instead of an exception, so
                // callers must check the result for null.
                return null;
            }

            // inner variables
            var serializer = new DataContractSerializer(typeof(ContractBaseDTO));
            // Stays null when the XML parses but its root is not a ContractBaseDTO, because of the
            // "as" cast below.
            ContractBaseDTO result;

            // api namespace replacement
            var content = source.Replace(
                "Sellaza.Epayment.Ftx.Service.Contracts",
                "Sellaza.Epayment.Ftx.InternalContracts");

            // EBICS content is extremely broken, we fix it on the fly
            if (content.Contains("EbicsContractDTO"))
            {
                // class name replacement
                content = content.Replace("EbicsContractDTO", "EbicsStandardContractDTO");
                // The class name is renamed before parsing so that the known-type lookup finds
                // EbicsStandardContractDTO. Malformed XML throws here.
                var xml = System.Xml.Linq.XDocument.Parse(content);

                var root = xml.Root;
                // Element lookups must use the root's default namespace; a bare name would never
                // match a namespaced data contract element.
                var ns = root.GetDefaultNamespace();

                // Each client key element is looked up up front; any of them may be absent, which
                // gives null and skips its move below.
                var authPrivate = root.Element(ns + "AuthClientPrivateKey");
                var authPublic = root.Element(ns + "AuthClientPublicKey");
                var cryptoPrivate = root.Element(ns + "CryptoClientPrivateKey");
                var cryptoPublic = root.Element(ns + "CryptoClientPublicKey");
                var signPrivate = root.Element(ns + "SignClientPrivateKey");
                var signPublic = root.Element(ns + "SignClientPublicKey");

                // DataContractSerializer reads members in a fixed order and skips elements that
                // come out of that order. Detaching each client key and appending it at the end
                // puts the six keys after all base members, in this order, which is where the
                // serializer expects them.
                if (authPrivate != null)
                {
                    authPrivate.Remove();
                    root.Add(authPrivate);
                }

                // The order of these appends must match the order the serializer expects for these
                // members; reordering the blocks would make later keys read as missing.
                if (authPublic != null)
                {
                    authPublic.Remove();
                    root.Add(authPublic);
                }

                if (cryptoPrivate != null)
                {
                    cryptoPrivate.Remove();
                    root.Add(cryptoPrivate);
                }

                if (cryptoPublic != null)
                {
                    cryptoPublic.Remove();
                    root.Add(cryptoPublic);
                }

                if (signPrivate != null)
                {
                    signPrivate.Remove();
                    root.Add(signPrivate);
                }

                if (signPublic != null)
                {
                    signPublic.Remove();
                    root.Add(signPublic);
                }

                // Formatting is disabled so that whitespace inside key values is neither added nor
                // changed when the document is turned back into text.
                content = xml.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
            }

            // load and return the actual contract
            using (var mem = new System.IO.MemoryStream())
            using (var writer = new System.IO.StreamWriter(mem))
            {
                writer.Write(content);
                writer.Flush();
                // The writer must be flushed and the stream rewound before reading, or the
                // serializer sees an empty or partial stream.
                mem.Position = 0;

                // ReadObject throws on XML that is not a known contract type. Every concrete
                // record must be listed as a KnownType on this class to be readable.
                result = serializer.ReadObject(mem) as ContractBaseDTO;
            }

            return result;
        }

        /// <summary>
        /// Serializes this instance into XML string
        /// </summary>
        /// <returns>
        /// String representation of the object
        /// </returns>
        public override string ToString()
        {
            // Serialized through the base type so that the output names the concrete type and
            // FromString can restore it polymorphically.
            var serializer = new DataContractSerializer(typeof(ContractBaseDTO));
            string result;

            using (var mem = new System.IO.MemoryStream())
            {
                serializer.WriteObject(mem, this);
                // Rewound so that the reader starts at the beginning of what was just written.
                mem.Position = 0;

                using (var reader = new System.IO.StreamReader(mem))
                {
                    result = reader.ReadToEnd();
                }
            }

            return result;
        }
    }
}
