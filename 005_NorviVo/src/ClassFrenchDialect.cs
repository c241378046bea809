using System;

namespace NorviVo
{
    /// <summary>
    /// Banks that speak the French EBICS dialect: downloads go out as FDL and uploads as FUL, each
    /// naming its file format.
    /// </summary>
    static class ClassFrenchDialect
    {
        /// <summary>
        /// Bank codes of the French institutes (8705: host SOGEFRP0XXX, see the contract dialog).
        /// </summary>
        private static readonly string[] FrenchInstitutes = { "8705" };

        public static bool IsFrenchInstitute(string bic)
        {
            return Array.IndexOf(FrenchInstitutes, bic) >= 0;
        }

        /// <summary>
        /// French institutes speak French (country FR); bank codes above 99999 are German ones (DE),
        /// the others Swiss (CH).
        /// </summary>
        public static ClassEClientJob1.EbicsDialect GetEbicsDialect(int bc, out string countryCode)
        {
            if (IsFrenchInstitute(bc.ToString()))
            {
                countryCode = "FR";
                return ClassEClientJob1.EbicsDialect.french;
            }

            countryCode = bc > 99999 ? "DE" : "CH";
            return bc > 99999 ? ClassEClientJob1.EbicsDialect.german : ClassEClientJob1.EbicsDialect.suisse;
        }

        /// <summary>
        /// The file format an FDL or FUL order names for the data type.
        /// </summary>
        public static string GetEbicsFxlFileFormat(int bc, ClassEClientJob1.DataType dataType)
        {
            switch (dataType)
            {
                case ClassEClientJob1.DataType.MT940:
                    return "camt.xxx.cfonb120.stm";
                case ClassEClientJob1.DataType.camt_053_xml:
                case ClassEClientJob1.DataType.camt_053_zip:
                    return "camt.053.001.02.stm";
                case ClassEClientJob1.DataType.Dta:
                    return "pain.xxx.cfonb160.dco";
                case ClassEClientJob1.DataType.GT836:
                    return "gt836";
                case ClassEClientJob1.DataType.MTD10:
                    return "mtd10";
                default:
                    throw new Exception(string.Format("No FDL/FUL file format for '{0}' (bank code {1}).", dataType, bc));
            }
        }
    }
}
