/*
 * Checks that BuildRequest, run on a download and an upload command that already have their
 * cookies set, puts the given base address once in front of the relative COMMAND_URL and returns a
 * handler holding the one client certificate passed in.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ZalviRia.Avaloq.Commands;
using Xunit;

namespace ZalviRia.Tests
{
    public class AvaloqCommandTests
    {
        // A request built with the client certificate carries it and puts the bank's address
        // once before the command's path.
        [Fact]
        public void RequestsWithTheCertificateNameTheAddressOnce()
        {
            // The certificate is loaded from the PFX bytes CreatePfx returns, opened with the same
            // password that was given to it.
            var certificate = new X509Certificate2(TestCertificate.CreatePfx("secret"), "secret");
            foreach (BaseCommand command in new BaseCommand[] { new DownloadCommand(), new UploadCommand() })
            {
                command.COMMAND_URL = "/ebanking/files";
                command.AuthenticationCookie = new Cookie("AUTH", "1", "/", "localhost");
                command.XRSFCookie = new Cookie("XSRF", "2", "/", "localhost");

                var handler = command.BuildRequest("https://localhost:8443", certificate);

                Assert.Equal("https://localhost:8443/ebanking/files", command.COMMAND_URL);
                Assert.Single(handler.ClientCertificates);
            }
        }
    }
}
