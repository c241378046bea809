/*
 * Writes the INI letter as a UTF-8 HTML file. It contains a heading with the HTML-encoded partner
 * and user ids and the current time, one section for each public key, and a line for place, date
 * and signature.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace NorviVo
{
    /// <summary>
    /// The INI letter: the subscriber's three public keys with their hashes, as an HTML page to
    /// print, sign and send to the bank, which compares them with the keys from INI and HIA.
    /// </summary>
    class ClassKeyLetter : ClassSign
    {
        public ClassKeyLetter(ClassKeyHandling euKey, ClassKeyHandling authKey, ClassKeyHandling cryptKey)
            : base(euKey, authKey, cryptKey)
        {
        }

        /// <summary>
        /// htmlFile is overwritten if it exists. The keys come from the base class in the fixed
        /// order A005, X002, E002.
        /// </summary>
        public void CreateHtmlLetter(string partnerId, string userId, string htmlFile)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>EBICS INI-Brief</title></head><body style=\"font-family:monospace\">\r\n");
            html.AppendFormat("<h1>EBICS INI-Brief</h1>\r\n<p>Partner ID: {0}<br>User ID: {1}<br>Datum: {2:dd.MM.yyyy HH:mm}</p>\r\n",
                WebUtility.HtmlEncode(partnerId), WebUtility.HtmlEncode(userId), DateTime.Now);
            AppendKey(html, "Bankfachlicher Schlüssel (INI)", "A005", this.euKey);
            AppendKey(html, "Authentifikationsschlüssel (HIA)", "X002", this.authKey);
            AppendKey(html, "Verschlüsselungsschlüssel (HIA)", "E002", this.cryptKey);
            html.Append("<p><br>Ort, Datum: ______________________ &nbsp; Unterschrift: ______________________</p>\r\n</body></html>\r\n");
            File.WriteAllText(htmlFile, html.ToString(), Encoding.UTF8);
        }

        private static void AppendKey(StringBuilder html, string title, string version, ClassKeyHandling key)
        {
            // Each bit length is the length of the byte array times eight, so a 256-byte modulus
            // is shown as 2048 bit and a 3-byte exponent as 24 bit. The key strings are
            // uppercased, and the hash comes from GetKeyHash over the exponent and the modulus.
            key.GetPubKeyParameter(out byte[] modulus, out byte[] exponent);
            html.AppendFormat("<h2>{0}, Version {1}</h2>\r\n<p>Exponent ({2} Bit):<br>{3}</p>\r\n<p>Modulus ({4} Bit):<br>{5}</p>\r\n<p>Hashwert (SHA-256):<br>{6}</p>\r\n",
                title, version, exponent.Length * 8, key.GetExponentString(true).ToUpper(), modulus.Length * 8,
                key.GetModulusString(true).ToUpper(), ClassKeyHandling.GetKeyHash(exponent, modulus));
        }
    }
}
