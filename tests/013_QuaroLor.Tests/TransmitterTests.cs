/*
 * Tests the Transmitter against a local ELM 4.0 distributor that one fixture builds once for the
 * whole test class. The fixture runs a shell script that writes the certificates into a fresh
 * temporary folder, loads the distributor's pfx from there and starts it. Each test takes a
 * Transmitter from the fixture, pointed at that folder and at an output folder of its own, and
 * checks salary declaration with result polling, contract synchronisation, ping, offline request
 * files and certificate installation. The distributor is shared, so a test that changes its clock
 * sets it back in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer;
using Elm.StandIn;
using QuaroLor;
using QuaroLor.Brirelio.Elm.Transmitter4;
using Xunit;

namespace QuaroLor.Tests
{
    /// <summary>
    /// Makes the test certificates (openssl, through the stand-in's make-certs.sh), keeps Mono's
    /// certificate stores in a folder of their own and starts the ELM 4.0 distributor stand-in.
    /// </summary>
    public sealed class ElmFixture : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique to this fixture, so certificates, stores and output never
        /// mix between runs; Dispose deletes it recursively.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "quarolor-" + Guid.NewGuid().ToString("N"));
        public readonly Elm40Distributor Distributor;

        public ElmFixture()
        {
            // Set in the constructor, before any test opens a certificate store, so
            // InstallCertificates writes into this folder instead of the user's own configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            // UseShellExecute is false so bash runs directly; the script is looked up next to the
            // test assembly, the folder path is quoted to survive spaces, and the second argument
            // is the password later used to open both pfx files.
            var script = Process.Start(new ProcessStartInfo("bash", "make-certs.sh \"" + Folder + "\" secret") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            script.WaitForExit();
            // A nonzero exit fails the fixture, and with it every test of the class, before any
            // certificate is read.
            Assert.Equal(0, script.ExitCode);
            Distributor = new Elm40Distributor(new X509Certificate2(Path.Combine(Folder, "distributor.pfx"), "secret", X509KeyStorageFlags.Exportable));
            Distributor.Start();
        }

        /// <summary>
        /// Only null picks the distributor's URL; an empty string is passed through unchanged,
        /// which the synchronisation test uses to run without an endpoint.
        /// </summary>
        public Transmitter Transmitter(string endpoint = null)
        {
            // Each call gets a new GUID output folder, so request.xml and response.xml of one
            // transmitter never overwrite another's.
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
            // The distributor is disposed before the folder holding its certificate is deleted.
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
        public void DeclaredSalaryIsProcessedThenAnsweredPerDomain()
        {
            var transmitter = elm.Transmitter();

            var sent = transmitter.DeclareSalary();
            Assert.True(sent.IsSuccessful, sent.ErrorMessage);
            Assert.NotEmpty(transmitter.Jobkey);

            // The distributor answers in steps: this first status poll is unfinished and the
            // result is Processing, while the next poll is finished, so these calls must stay in
            // this order.
            Assert.False(transmitter.GetStatusFromDeclareSalary().Finished);
            var processing = transmitter.GetResultFromDeclareSalaryAHVAVS("key", "password", "001", "1234567");
            Assert.Equal(TransmissionResultState.Processing, processing.ResultState);
            Assert.True(processing.ExpectedAvailabilitySpecified);

            var status = transmitter.GetStatusFromDeclareSalary();
            Assert.True(status.Finished, status.Error);
            Assert.Contains("2 persons declared", status.Plausibility);
            var result = transmitter.GetResultFromDeclareSalaryAHVAVS("key", "password", "001", "1234567");
            Assert.Equal(TransmissionResultState.Success, result.ResultState);
            Assert.True(result.IsSuccessful);
            // The decrypted answer is also written to XMLWritePath under ResponseOutFileName,
            // which is where the salary total is checked.
            Assert.Contains("<SalaryTotal>142500.50</SalaryTotal>", File.ReadAllText(Path.Combine(transmitter.XMLWritePath, "response.xml")));

            // A fault of the distributor fills Error and SdFault.
            transmitter.Jobkey = "unknown";
            var fault = transmitter.GetStatusFromDeclareSalary();
            Assert.Equal("Error Notification: Error,Unknown job key unknown.,4000", fault.SdFault.Trim());
            Assert.Equal(fault.SdFault, fault.Error);
        }

        // Without an endpoint the synchronisation fails; with one, its result is fetched online
        // even while Online is false.
        [Fact]
        public void ContractSynchronisationWithoutAProxyFails()
        {
            // An empty endpoint makes the call fail with the error text "Communication" instead of
            // throwing.
            var sent = elm.Transmitter("").SynchronizeContract();

            Assert.False(sent.IsSuccessful);
            Assert.Equal("Communication", sent.ErrorMessage);

            var transmitter = elm.Transmitter();
            Assert.True(transmitter.SynchronizeContract().IsSuccessful);
            transmitter.Online = false;
            // Online is false here, yet the result is still Processing, which shows this call
            // reaches the distributor.
            var result = transmitter.GetResultFromSynchronizeContract("C-1", "Insurer", "2024-01-01", "C-4711", "BVG1", "key", "password");
            Assert.Equal(TransmissionResultState.Processing, result.ResultState);
        }

        [Fact]
        public void PingFailsWhenTheServerClockIsMoreThanFiveMinutesOff()
        {
            var transmitter = elm.Transmitter();
            Assert.True(transmitter.Ping());
            try
            {
                // Ten minutes is past the five-minute tolerance the test checks; the finally block
                // restores the clock because later tests share this distributor.
                elm.Distributor.ClockOffset = TimeSpan.FromMinutes(10);
                Assert.False(transmitter.Ping());
            }
            finally
            {
                elm.Distributor.ClockOffset = TimeSpan.Zero;
            }
        }

        [Fact]
        public void OfflineDeclarationWritesTheRequestFilesWithoutAServer()
        {
            // With Online false this address is never contacted, so no job key comes back and only
            // the plain and encrypted request files are written.
            var transmitter = elm.Transmitter("http://127.0.0.1:9/elm40/");
            transmitter.Online = false;

            var sent = transmitter.DeclareSalary();

            Assert.True(sent.IsSuccessful, sent.ErrorMessage);
            Assert.Empty(transmitter.Jobkey);
            Assert.Contains("MUSTER-2024-01", File.ReadAllText(Path.Combine(transmitter.XMLWritePath, "request.xml")));
            Assert.Contains("EncryptedData", File.ReadAllText(Path.Combine(transmitter.XMLWritePath, "requestEncrypted.xml")));
        }

        [Fact]
        public void OfflinePingWritesTheRequestWithoutReachingTheServer()
        {
            var transmitter = elm.Transmitter();
            transmitter.Online = false;

            Assert.False(transmitter.Ping());
            Assert.Contains("SystemDateTime", File.ReadAllText(Path.Combine(transmitter.XMLWritePath, "request.xml")));
        }

        [Fact]
        public void OfflineSignedPingWritesASignedRequestWithoutReachingTheServer()
        {
            var transmitter = elm.Transmitter();
            // Installing first sets the thumbprints and puts the certificates where the proxy's
            // lookups below search for them.
            Assert.True(transmitter.InstallCertificates(true));
            var proxy = new ElmProxy { ProtectionLevel = ProtectionLevel.Sign, Online = false, Uri = new Uri(elm.Distributor.Url), RequestFilename = Path.Combine(elm.Folder, "signed-ping.xml") };
            proxy.SetClientCertificate(StoreLocation.CurrentUser, StoreName.My, X509FindType.FindByThumbprint, transmitter.ClientCertThumbprint);
            proxy.SetServiceCertificate(StoreLocation.CurrentUser, StoreName.TrustedPeople, X509FindType.FindByThumbprint, transmitter.ServiceCertThumbprint);

            var reply = proxy.Ping(new PingRequest { SystemDateTime = DateTime.Now });
            Assert.Contains("SignatureValue", File.ReadAllText(proxy.RequestFilename));
            // Offline, the proxy only writes the signed request to RequestFilename and returns
            // null as its reply.
            Assert.Null(reply);
        }

        [Fact]
        public void InstallCertificatesPutsEachCertificateInItsStore()
        {
            var transmitter = elm.Transmitter();

            Assert.True(transmitter.InstallCertificates(true));

            Assert.True(transmitter.CertificatesInstalled);
            Assert.True(Find(StoreName.My, transmitter.ClientCertThumbprint).HasPrivateKey);
            Assert.NotNull(Find(StoreName.TrustedPeople, transmitter.ServiceCertThumbprint));
            Assert.NotNull(Find(StoreName.AuthRoot, transmitter.AuthCertThumbprint));
        }

        /// <summary>
        /// Returns the first certificate in the current user's store with that thumbprint, or null;
        /// validOnly is false so certificates that fail chain validation are found as well.
        /// </summary>
        private static X509Certificate2 Find(StoreName name, string thumbprint)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return found.Count > 0 ? found[0] : null;
            }
            finally
            {
                // The store is closed in finally so a failed lookup does not leave it open.
                store.Close();
            }
        }
    }
}
