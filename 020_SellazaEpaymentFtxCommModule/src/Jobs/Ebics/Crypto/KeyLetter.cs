/*
 * Writes one HTML page holding three initialisation letters: INI for the signature key, then HIA
 * for the authentication and encryption keys. Each letter shows customer and subscriber id, the
 * current date and time, exponent, modulus and public-key hash, followed by a signature line.
 * CreateHtmlLetter builds the whole page in memory through AppendKey, writes it to the given path
 * with the platform file manager, then logs the path.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto
{
    /// <summary>
    /// The subscriber's initialisation letter for INI and HIA, as an HTML page to print and sign:
    /// for the signature (A005), authentication (X002) and encryption (E002) key it shows
    /// exponent, modulus and the SHA-256 hash that the bank compares with the keys it received.
    /// </summary>
    public class KeyLetter
    {
        private readonly IHelperManager _specificPlatform;
        private readonly IFtxLogManager _logger;
        private readonly LogType _logType;
        private readonly KeyHandling _keysIni;
        private readonly KeyHandling _keysHiaAuth;
        private readonly KeyHandling _keysHiaCryp;

        public KeyLetter(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager logger, LogType logType,
            KeyHandling keysIni, KeyHandling keysHiaAuth, KeyHandling keysHiaCryp)
        {
            _specificPlatform = specificPlatform;
            _logger = logger;
            _logType = logType;
            _keysIni = keysIni;
            _keysHiaAuth = keysHiaAuth;
            _keysHiaCryp = keysHiaCryp;
        }

        public async Task CreateHtmlLetter(string partnerId, string userId, string path)
        {
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>EBICS</title></head><body>");
            AppendKey(html, "INI", "A005", _keysIni, partnerId, userId);
            AppendKey(html, "HIA", "X002", _keysHiaAuth, partnerId, userId);
            AppendKey(html, "HIA", "E002", _keysHiaCryp, partnerId, userId);
            html.Append("</body></html>");

            // The log line only follows a completed write. If Write throws, nothing is logged and
            // the exception reaches the caller.
            await _specificPlatform.FileManager.Write(path, html.ToString());
            await _logger.InfoTask(_logType, "Key letter written: {0}", path);
        }

        private void AppendKey(StringBuilder html, string orderType, string version, KeyHandling key, string partnerId, string userId)
        {
            // Passing false exports only exponent and modulus, so the private part never reaches
            // the letter.
            var parameters = key.RsaKeys.ExportParameters(false);
            // The hash is built from the same exponent and modulus the letter prints, so the
            // printed values and the hash always describe one key.
            byte[] hash = KeyHandling.PublicKeyHash(_specificPlatform.CryptoManager, parameters.Exponent, parameters.Modulus);

            // Partner and user id are HTML-encoded because they are inserted into markup, while
            // order type and version are fixed strings.
            html.AppendFormat("<h2>Initialisierungsbrief {0} ({1})</h2><p>Datum: {2:dd.MM.yyyy HH:mm}<br>Kunden-ID: {3}<br>Teilnehmer-ID: {4}</p>",
                orderType, version, DateTime.Now, WebUtility.HtmlEncode(partnerId), WebUtility.HtmlEncode(userId));
            // All three hex values are upper-cased, so the letter looks the same whatever case the
            // string helpers return.
            html.AppendFormat("<p>Exponent:<br><code>{0}</code></p><p>Modulus:<br><code>{1}</code></p><p>Hashwert (SHA-256):<br><code>{2}</code></p>",
                key.GetExponentString(true).ToUpper(), key.GetModulusString(true).ToUpper(), ClientConfiguration.ToHexString(hash, true).ToUpper());
            html.Append("<p>Ort/Datum, Unterschrift: ______________________________</p><hr>");
        }
    }
}
