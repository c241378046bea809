/*
 * Runs the ELM 3.0 Transmitter, reached through the Elm40 extern alias, against a local
 * Elm30Distributor that one fixture creates for the whole class. The fixture points the
 * certificate stores at a private config folder and runs make-certs.sh to write a CA certificate,
 * a distributor certificate and a client certificate into a fresh temp folder. It then starts the
 * distributor with the distributor's key. Each test takes a Transmitter from the fixture with its
 * own output folder and calls the deferred declaration, status and contribution methods in turn.
 */
extern alias Elm40;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Elm.StandIn;
using Elm40::QuaroLor;
using Xunit;

namespace QuaroLor.Tests
{
    /// <summary>
    /// Makes the test certificates (openssl, through the stand-in's make-certs.sh), keeps Mono's
    /// certificate stores in a folder of their own and starts the ELM 3.0 distributor stand-in.
    /// </summary>
    public sealed class ElmFixture : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps separate runs apart. Dispose deletes the folder with everything
        /// in it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "quarolor30-" + Guid.NewGuid().ToString("N"));
        public readonly Elm30Distributor Distributor;

        public ElmFixture()
        {
            // This is set before any certificate work, so stores written during the tests land
            // under the temp folder. Nothing resets it, so it holds for the rest of the process.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            // The folder and the password go to the script as arguments. The script runs from the
            // test output folder, so make-certs.sh is looked up there.
            var script = Process.Start(new ProcessStartInfo("bash", "make-certs.sh \"" + Folder + "\" secret") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            script.WaitForExit();
            // A nonzero exit stops the fixture before the distributor tries to load a certificate
            // that may be missing.
            Assert.Equal(0, script.ExitCode);
            // Exportable allows the private key of the loaded distributor certificate to be
            // exported.
            Distributor = new Elm30Distributor(new X509Certificate2(Path.Combine(Folder, "distributor.pfx"), "secret", X509KeyStorageFlags.Exportable));
            Distributor.Start();
        }

        /// <summary>
        /// Null gives the distributor's own URL, while an empty string passes through as it is,
        /// which tests use to make proxy creation fail. XMLWritePath gets a new folder on every
        /// call, so each transmitter's request.xml and response.xml are its own.
        /// </summary>
        public Transmitter Transmitter(string endpoint = null)
        {
            return new Transmitter
            {
                EndpointURL = endpoint ?? Distributor.Url,
                ClientCertificatePathFilename = Path.Combine(Folder, "client.pfx"),
                ClientCertificatePassword = "secret",
                ServiceCertificatePathFilename = Path.Combine(Folder, "distributor.cer"),
                CertAuthCertificatePathFilename = Path.Combine(Folder, "ca.cer"),
                RequestXmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "declaration.xml"),
                MonitoringID = "tests",
                Online = true,
                XMLWritePath = Path.Combine(Folder, "out-" + Guid.NewGuid().ToString("N")),
                RequestOutFileName = "request.xml",
                ResponseOutFileName = "response.xml",
            };
        }

        public void Dispose()
        {
            Distributor.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class TransmitterTests : IClassFixture<ElmFixture>
    {
        private readonly ElmFixture elm;

        public TransmitterTests(ElmFixture elm)
        {
            this.elm = elm;
        }

        [Fact]
        public void DeferredDeclarationIsProcessedThenAnswersItsContributions()
        {
            var transmitter = elm.Transmitter();

            var sent = transmitter.DeclareSalaryDeferred();
            Assert.True(sent.IsSuccessful, sent.ErrorMessage);
            Assert.NotEmpty(transmitter.Jobkey);

            // On the first round the status is unfinished and the contribution query answers
            // Processing with an expected availability. Only the second round finds the job
            // finished.
            Assert.False(transmitter.GetStatusFromDeclareSalaryDeferred().Finished);
            var processing = transmitter.GetContributionsFromDeclareSalary("C-4711", "BVG1", "key", "password");
            Assert.Equal(TransmissionResultState.Processing, processing.ResultState);
            Assert.True(processing.ExpectedAvailabilitySpecified);

            var status = transmitter.GetStatusFromDeclareSalaryDeferred();
            Assert.True(status.Finished, status.Error);
            Assert.Contains("2 persons declared", status.Plausibility);
            var contributions = transmitter.GetContributionsFromDeclareSalary("C-4711", "BVG1", "key", "password");
            Assert.Equal(TransmissionResultState.Success, contributions.ResultState);
            Assert.True(contributions.IsSuccessful);
            // The contribution answer is written to ResponseOutFileName inside XMLWritePath.
            Assert.Contains("<SalaryTotal>92250.50</SalaryTotal>", File.ReadAllText(Path.Combine(transmitter.XMLWritePath, "response.xml")));
        }

        // A missing MonitoringID stops the declaration, a proxy that can't be made (no endpoint)
        // the contract synchronisation.
        [Fact]
        public void SendingStopsOnInvalidSettingsOrWithoutAProxy()
        {
            var transmitter = elm.Transmitter();
            // An empty MonitoringID fails validation before anything is sent, so Jobkey stays
            // empty.
            transmitter.MonitoringID = "";
            var declared = transmitter.DeclareSalaryDeferred();
            Assert.Equal("Validation", declared.ErrorMessage);
            Assert.False(declared.IsSuccessful);
            Assert.Empty(transmitter.Jobkey);

            // ErrorMessage names the stage that failed: Validation for bad settings, Communication
            // for the proxy that could not be made.
            var synchronised = elm.Transmitter("").SychronizeContractDeferred();
            Assert.Equal("Communication", synchronised.ErrorMessage);
            Assert.False(synchronised.IsSuccessful);
        }

        [Fact]
        public void OfflineDeclarationWritesTheSignedRequestWithoutAServer()
        {
            // The endpoint is not the distributor's, so success can only come from the offline
            // path.
            var transmitter = elm.Transmitter("http://127.0.0.1:9/elm30/");
            transmitter.Online = false;

            var sent = transmitter.DeclareSalaryDeferred();

            Assert.True(sent.IsSuccessful, sent.ErrorMessage);
            Assert.Empty(transmitter.Jobkey);
            var request = File.ReadAllText(Path.Combine(transmitter.XMLWritePath, "request.xml"));
            // The written request holds the declaration from declaration.xml together with a
            // signature.
            Assert.Contains("MUSTER-2024-01-ELM30", request);
            Assert.Contains("SignatureValue", request);
        }

        [Fact]
        public void FaultOfTheDistributorReachesTheCallerAsItsNotifications()
        {
            var transmitter = elm.Transmitter();
            // A real job is sent first, and its Jobkey is then replaced by one the distributor
            // does not know.
            Assert.True(transmitter.DeclareSalaryDeferred().IsSuccessful);
            transmitter.Jobkey = "unknown";

            var status = transmitter.GetStatusFromDeclareSalaryDeferred();

            Assert.False(status.Finished);
            // The status call returns instead of throwing. SdFault holds the notification text,
            // trimmed here, and Error carries exactly the same string.
            Assert.Equal("Error Notification: Error,Unknown job key unknown.,4000", status.SdFault.Trim());
            Assert.Equal(status.SdFault, status.Error);
        }
    }
}
