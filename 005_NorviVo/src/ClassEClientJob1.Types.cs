/*
 * Declares the enums Execute uses to choose a transfer format. It also detects the pain.001
 * variant of an upload file and whether the contract qualifies for the direct-ACK handling.
 * GetDetailedPain001Version looks only at the XML root namespace. IsUbsEbicsKeyDirect reads the
 * contract configuration through ReadDatabase. Both catch their own exceptions and fall back to a
 * neutral value, so callers never see a read error from them.
 */
using System;
using System.IO;
using System.Xml;
using NorviVo.RenvonorPartnerEbics1;
using Ionic.Zip;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// ElleliaXml10 has the same underlying value as french, so the two names compare equal.
        /// </summary>
        public enum EbicsDialect
        {
            french,
            german,
            suisse,
            // The French dialect, as CreateXml names it where it writes FDL/FUL order parameters.
            ElleliaXml10 = french,
        }

        /// <summary>
        /// Result type of GetDetailedPain001Version. Unknown means the file could not be loaded,
        /// and AnotherVersion means its root namespace was not recognised.
        /// </summary>
        public enum Pain001Version
        {
            Unknown = 0,
            pain_001_001_02 = 1,
            pain_001_001_03 = 2,
            pain_001_001_03_ch_02 = 3,
            pain_001_003_03 = 4, // CCT
            AnotherVersion = 5,
        }

        /// <summary>
        /// Format codes that Execute chooses per job code and bank code and hands to GenericUpload
        /// or GenericDownload. Several suffixed members, such as MT940_ZK3, Esr_ZK5, MT942Intra_ZK4
        /// and Devisen_ZX1, are the variants Execute picks for bc 230 when isUbsEbicsKeyDirect is
        /// 0.
        /// </summary>
        public enum DataType
        {
            Unknown = 0,

            MT940 = 1, // Use different formats pointed by ebicsDialect!
            MT940_ZK3 = 2,
            MT940_ZB2 = 3,

            MT942Intra = 4,
            MT942Intra_ZK4 = 5,
            MT942Vm = 6,

            MT571 = 7,
            Esr = 8,
            Esr_ZK5 = 9,
            Lsv_V11 = 10,

            Devisen = 11,
            Devisen_ZX1 = 12,

            FT63 = 13,

            /// <summary>
            /// Used when the order is described by jobDetail. Execute sets jobDetail itself for
            /// codes 221 to 223 and takes it as given for code 998.
            /// </summary>
            DownloadUsingJobDetail = 14,

            // ReSharper disable once IdentifierTypo
            Dta = 15,
            DtaOhneUnterschrift = 16,
            DtaDispo = 17,
            DtaEil = 18,
            DtaTest = 19,
            DtaEinzel = 20,
            DtaEinzelExpress = 21,
            GT836 = 22,
            LsvPlus = 23,
            MT100 = 24,
            MT101 = 25,
            MT300 = 26,
            MT320 = 27,
            MT330 = 28,
            MT350 = 29,
            MT515 = 30,
            MT535 = 31,
            MT535_ZW2 = 32,
            MT536 = 33,
            MT566 = 34,
            MT590 = 35,
            MT900 = 36,
            MT910 = 37,
            MTD10 = 38,

            UploadUsingJobDetail = 39,

            HAC = 40,
            HPD = 41,

            /// <summary>
            /// The four pain001 members are the choices for job code 130, picked from bc and, for
            /// some banks, from the file's namespace.
            /// </summary>
            pain001_ch = 42,
            pain001_003_03_cct = 43,
            pain001_001_003 = 44,
            pain001_001_003_xic = 45,
            pain008 = 46,
            pain002_ch = 47,
            pain002_d = 48,

            DtAus_IZV = 49,
            DtAus_DTE = 50,
            DtAus_IZG = 51,
            DtAus_IZL = 52,
            DtAus_ECS = 53,
            DtAus_POZ = 54,
            DtAus_DTV = 55,
            DtAzv_AZV = 56,

            EDoc = 57,
            UbsFz01 = 58,

            /// <summary>
            /// The _xml and _zip variants are chosen per bank in jobs 243, 244 and 247.
            /// </summary>
            camt_053_xml = 59,
            camt_052_xml = 60,
            camt_054_xml = 61,
            camt_054_ZS2 = 62, 

            camt_053_zip = 63,
            camt_052_zip = 64,
            camt_054_zip = 65, 
            
            camt_052_Raiff_mitDetails_ohneEsr_auchOhne = 66,
            camt_052_Raiff_mitDetails_ohneEsr = 67,
            camt_052_Raiff_ohneDetails_ohneEsr_auchOhne = 68,
            camt_052_Raiff_ohneDetails_ohneEsr = 69,

            camt_053_Raiff_mitDetails_ohneEsr_auchOhne = 70,
            camt_053_Raiff_mitDetails_ohneEsr = 71,
            camt_053_Raiff_ohneDetails_ohneEsr_auchOhne = 72,
            camt_053_Raiff_ohneDetails_ohneEsr = 73,

            camt_054_Raiff_Zip_ESR = 74, // sic 261
            camt_054_Raiff_Zip_LSV = 75, // sic 262
            camt_054_Raiff_Zip_Belastungen = 76, // sic 263
            camt_054_Raiff_Zip_SonsGutschr = 77, // sic 264

            camt_053_mitTiff = 78,
            camt_054_mitTiff = 79,
            mt90_mitTiff = 80,
            EbicsHtd = 81,
            EbicsHkd = 82,
            EbicsHaa = 83,
            EbicsHpd = 84,
            EbicsHev = 85,
            EbicsPtk = 86,
            EbicsHvu = 87,
            EbicsHvz = 88,
            EbicsHvd = 89,
            EbicsHvt = 90,
            EbicsHve = 91,
            EbicsHvs = 92,
            EbicsBka = 93,
            EbicsSpr = 94,
            EbicsHcs = 95,
            EbicsInAOT = 96,
            EbicsOutCCT = 97,
            EbicsOutCCU = 98,
            EbicsOutAZV = 99,
            EbicsOutCDB = 100,
            EbicsOutCDD = 101,
            EbicsOutXVE = 102,
            EbicsOutAOT = 103,
            /// <summary>
            /// The two generic members are set for jobs 138 and 259, where the order type comes
            /// from the modem ini entry rather than from this enum.
            /// </summary>
            GenericEbicsUpload = 104,
            GenericEbicsDownload = 105,
        }

        /// <summary>
        /// Loads the whole XML file and maps the namespace of its root element, so a root in
        /// "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03" gives pain_001_001_03. A missing or
        /// non-XML file leaves Unknown, because every exception is swallowed.
        /// </summary>
        private Pain001Version GetDetailedPain001Version(string sourceFile)
        {
            Pain001Version resultVersion = Pain001Version.Unknown;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sourceFile);
                switch (doc.DocumentElement.NamespaceURI)
                {
                    case "urn:iso:std:iso:20022:tech:xsd:pain.001.003.03":
                        resultVersion = Pain001Version.pain_001_003_03;
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03":
                        resultVersion = Pain001Version.pain_001_001_03;
                        break;
                    case "http://www.six-interbank-clearing.com/de/pain.001.001.03.ch.02.xsd":
                        resultVersion = Pain001Version.pain_001_001_03_ch_02;
                        break;
                    case "urn:iso:std:iso:20022:tech:xsd:pain.001.001.02":
                        resultVersion = Pain001Version.pain_001_001_02;
                        break;
                    default:
                        resultVersion = Pain001Version.AnotherVersion;
                        break;
                }
            }
            // ReSharper disable once CatchAllClause
            catch (Exception)
            {
            }

            return resultVersion;
        }

        /// <summary>
        /// True only when the contract parameters can be read and the host value hst equals
        /// "UBSEBICS". Any failed read, including ReadDatabase's error for a too-short contractXml,
        /// is logged and yields false.
        /// </summary>
        private bool IsUbsEbicsKeyDirect()
        {
            try
            {
                // ReSharper disable once IdentifierTypo
                string ptk, dns, ip, warn, hst, clientUid, bankUid, bic;
                SignVersion signVersion;
                // Builds the same day-of-month log name WriteLog uses, for example
                // "ZVDF_07.Log.Txt" on the 7th.
                string logPathZvdf = Path.Combine(this.logPath, string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00")));
                ClassClientConfiguration currentConfig = this.ReadDatabase();
                int port, initState;
                // The other out values are read but not used, and a false return also ends in
                // false.
                if (currentConfig.GetContractParameters(logPathZvdf, out ptk, out dns, out ip, out warn, out port, out hst, out clientUid, out bankUid, out initState, out bic, out signVersion))
                {
                    return (hst == "UBSEBICS");
                }
            }
            // ReSharper disable once CatchAllClause
            catch (Exception error)
            {
                WriteLog("Cannot read contracts config parameters: \r\n" + error.ToString());
            }

            return false;
        }
    }
}
