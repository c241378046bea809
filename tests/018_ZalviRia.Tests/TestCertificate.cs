/*
 * Creates throwaway PKCS#12 files for the tests by running the openssl command in a new temporary
 * folder, and returns the path of the resulting PFX.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZalviRia.Tests
{
    internal static class TestCertificate
    {
        /// <summary>
        /// A self-signed certificate with its key in a PFX file, made by openssl with the
        /// algorithms that Mono reads.
        /// </summary>
        public static string CreatePfx(string password)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // -nodes writes the key PEM unencrypted so the export below can read it without a
            // password; the certificate is valid for two days.
            Run(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=Muster");
            // The key and certificate PBE and the SHA-1 MAC are set explicitly instead of
            // openssl's defaults, and the password is passed on the command line.
            Run(folder, "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:" + password + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            return Path.Combine(folder, "cert.pfx");
        }

        private static void Run(string folder, string arguments)
        {
            // Only stderr is redirected, and it is read to the end before WaitForExit, so a full
            // pipe cannot stall openssl.
            var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                // Any openssl failure fails the calling test at once.
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}
