using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using QRCoder;
using System;
using System.IO;
using System.Drawing;
using System.Net;

namespace ZalviRia
{
    /// <summary>
    /// Extension component for the banking app.
    /// </summary>
    public class XEvvizaExtensions : IEvvizaExtensions
    {
        /// <summary>
        /// Creates the photo tan locally using the encoded content.
        /// </summary>
        /// <param name="filePath">The file path to be saved.</param>
        /// <param name="encodedContent">Content to be converted.</param>
        /// <returns><c>True</c> if the operation succeeded; otherwise, <c>False</c>.</returns>
        public bool CreatePhotoTanLocally(string filePath, string encodedContent)
        {
            // Generates using QRCoder
            string correctionLevel = "L";
            // correctionLevel is fixed to "L", so this chain always picks ECCLevel.L. Any letter
            // other than L, M or Q would fall through to H.
            QRCodeGenerator.ECCLevel eccLv = correctionLevel == "L" ? QRCodeGenerator.ECCLevel.L : correctionLevel == "M" ? QRCodeGenerator.ECCLevel.M : correctionLevel == "Q" ? QRCodeGenerator.ECCLevel.Q : QRCodeGenerator.ECCLevel.H;

            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            {
                using (QRCodeData qrData = qrGenerator.CreateQrCode(encodedContent, eccLv))
                {
                    using (QRCode qrCode = new QRCode(qrData))
                    {
                        // Each QR module is drawn as 20 pixels, and the final true adds the
                        // quiet-zone border around the code.
                        qrCode.GetGraphic(20, Color.Black, Color.White, true).Save(filePath);
                    }
                }
            }
            // Always returns true; any failure reaches the caller as an exception instead.
            return true;
        }


        /// <summary>
        /// The URL for image conversion
        /// </summary>
        public static string CONVERT_URL = "https://chart.apis.google.com/chart?cht=qr&chs={1}x{2}&chl={0}";

        /// <summary>
        /// Creates the photo tan online using the encoded content.
        /// </summary>
        /// <param name="filePath">The file path to be saved.</param>
        /// <param name="encodedContent">Content to be converted.</param>
        /// <returns><c>True</c> if the operation succeeded; otherwise, <c>False</c>.</returns>
        public async Task<bool> CreatePhotoTanOnline(string filePath, string encodedContent)
        {
            bool bOK_ = true;
            try
            {
                // Null content is sent as an empty string. Escaping keeps &, # and spaces from
                // breaking the chart query string.
                string content = Uri.EscapeDataString(encodedContent ?? String.Empty);
                // {0} is the escaped content, {1} the width and {2} the height, giving a 200x200
                // image.
                string restUrl = String.Format(CONVERT_URL, content, "200", "200");
                WebResponse webResponse = null; Stream stream = null;

                // === ASYNC ===
                webResponse = await WebRequest.Create(restUrl).GetResponseAsync();
                stream = webResponse.GetResponseStream();

                MemoryStream ms = new MemoryStream();
                byte[] data = new byte[1024];
                int size = 0;

                // Writes data to memory stream
                do
                {
                    // Read returns 0 only at end of stream, which ends the loop after one harmless
                    // zero-length write.
                    size = stream.Read(data, 0, data.Length);
                    ms.Write(data, 0, size);
                }
                while (size > 0);
                ms.Position = 0;

                // Saves generated image to storage
                Image.FromStream(ms).Save(filePath);

                // Closes all
                webResponse.Close();
                stream.Close();
                ms.Close();
            }
            catch (Exception)
            {
                // Any failure here, including network, HTTP status or image decoding errors,
                // yields false instead of throwing.
                bOK_ = false;
            }


            return bOK_;
        }
    }


}
