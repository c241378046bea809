/*
 * Maps an EBICS version code to the XML namespace its messages use; only "H003" and "H004" are
 * known, and any other value, null included, throws.
 */
using System;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    internal static class EbicsNameSpaces
    {
        public static string GetEbicsXmlns(string ebicsVersion)
        {
            switch (ebicsVersion)
            {
                case "H003": return "http://www.ebics.org/H003";
                case "H004": return "urn:org:ebics:H004";
                default: throw new Exception(string.Format("Unknown ebicsVersion '{0}'.", ebicsVersion));
            }
        }
    }
}
