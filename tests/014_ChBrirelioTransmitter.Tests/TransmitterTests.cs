using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Ch.Brirelio.Transmitter;
using Elm.StandIn;
using Xunit;

namespace welmelix.Tests
{
    /// <summary>
    /// Certificates made with openssl (make-certs.sh of the ELM stand-in) in a new folder.
    /// </summary>
    public class Certificates
    {
        /// <summary>
        /// The GUID in "N" format gives each instance its own folder, so the script never writes
        /// into the files of an earlier run.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "welmelix-" + Guid.NewGuid().ToString("N"));

        public Certificates()
        {
            // bash must be on the PATH, and make-certs.sh must sit in the test output directory,
            // which is the working directory. The folder and the password "secret" are passed as
            // arguments, and every later certificate call uses the same password.
            Process openssl = Process.Start(new ProcessStartInfo("bash", "make-certs.sh \"" + Folder + "\" secret")
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
            // The process must have exited before ExitCode can be read. A nonzero code fails the
            // fixture, and with it every test in the class, before any transmitter call.
            openssl.WaitForExit();
            Assert.Equal(0, openssl.ExitCode);
        }

        /// <summary>
        /// These are the three files the transmitter calls take: the client PFX with its key, the
        /// distributor's certificate, and the CA certificate.
        /// </summary>
        public string Client { get { return Path.Combine(Folder, "client.pfx"); } }
        public string Server { get { return Path.Combine(Folder, "distributor.cer"); } }
        public string Ca { get { return Path.Combine(Folder, "ca.cer"); } }
    }

    /// <summary>
    /// Runs the transmitter the way the FoxPro ERP does, against the ELM 2.0 distributor stand-in
    /// started on a free port.
    /// </summary>
    public class TransmitterTests : IClassFixture<Certificates>, IDisposable
    {
        private const string Monitoring = "TEST-ERP-001";
        private readonly Certificates certificates;
        private readonly Elm20Distributor distributor;
        /// <summary>
        /// Each test's own output folder holds the CSV log, the EIV files and the copies that a
        /// test signs.
        /// </summary>
        private readonly string output = Path.Combine(Path.GetTempPath(), "welmelix-" + Guid.NewGuid().ToString("N"));
        private readonly string declaration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "declaration.xml");
        private readonly Transmitter transmitter = new Transmitter();

        public TransmitterTests(Certificates certificates)
        {
            this.certificates = certificates;
            distributor = new Elm20Distributor(new X509Certificate2(Path.Combine(certificates.Folder, "distributor.pfx"), "secret", X509KeyStorageFlags.Exportable));
            distributor.Start();
            Directory.CreateDirectory(output);
            // This points the transmitter's log into the test's output folder.
            transmitter.SdcLogParamDefine(2, Path.Combine(output, "welmelix.csv"));
            // This sets the schema folder used by the validation filter, which the schema test
            // depends on.
            transmitter.SdcSchemaPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas"));
        }

        public void Dispose()
        {
            distributor.Dispose();
        }

        private static XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document;
        }

        // Accessibility, interoperability, a signed and encrypted declaration online and
        // its status, as the ERP calls them one after the other.
        [Fact]
        public void DeclarationIsSentOnlineAndItsStatusChecked()
        {
            string url = distributor.Url;
            // The certificates are installed before any call that needs them. The
            // missing-certificate test shows that the send looks the client certificate up in
            // CurrentUser\My.
            Assert.Equal("done", transmitter.SdcCertificatesInstall(certificates.Client, "secret", certificates.Server, certificates.Ca));
            Assert.Equal("Grüezi", transmitter.SdcAccessibility("Grüezi", url));

            // Both numbers go to the server and come back: 100.25 + 0.5 = 100.75 and 100.25 - 0.5
            // = 99.75. The umlauts check that the text keeps its encoding both ways.
            InteroperabilityResults interoperability = transmitter.SdcInteroperability(Monitoring, "ÄÖÜ", 100.25, 0.5, DateTime.Now, url,
                certificates.Client, "secret", certificates.Server, certificates.Ca);
            Assert.Equal("", interoperability.lcError);
            Assert.Equal("ÄÖÜ", interoperability.lcUmlautString);
            Assert.Equal(100.75, interoperability.lnAdditionResult);
            Assert.Equal(99.75, interoperability.lnSubtractionResult);

            // The eiv.xml path receives the envelope as it was sent. The processed file reported
            // back is the input path itself.
            XMLFileProcessResults sent = transmitter.XMLFileProcess(declaration, "TEST-ERP-002", true, true, true, url, true, Path.Combine(output, "eiv.xml"),
                false, true, certificates.Client, "secret", certificates.Server, certificates.Ca);
            Assert.Equal("", sent.lcError);
            Assert.Equal(declaration, sent.lcXMLProcessedFile);
            Elm20Distributor.Job job = distributor.Jobs[sent.lcJobKey];
            Assert.Equal("TEST-ERP-002", job.MonitoringID);
            Assert.Empty(job.Errors);
            // "EncryptedData" is the XML Encryption element, so the written envelope holds the
            // declaration encrypted.
            Assert.Contains("EncryptedData", File.ReadAllText(Path.Combine(output, "eiv.xml")));

            // lcContext is the context file that the send produced, and it is handed back for the
            // status request.
            StatusResults status = transmitter.SdcStatusCheck(sent.lcContext, sent.lcJobKey, url, certificates.Client, "secret", certificates.Server, certificates.Ca);
            Assert.Equal("", status.lcError);
            Assert.True(status.llFinished);
            Assert.Equal(job.ResponseID, status.lcResponseID);
            Assert.Equal("true", Load(status.lcPlausibility).DocumentElement["Plausible", Elm20Distributor.Container].InnerText);
            // The context file is left as it was, so the status can be checked again.
            Assert.Equal("", transmitter.SdcStatusCheck(sent.lcContext, sent.lcJobKey, url, certificates.Client, "secret", certificates.Server, certificates.Ca).lcError);
        }

        // Offline, the declaration goes through the output pipeline only: the signed envelope is
        // written to the EIV file and nothing reaches a server. XMLFileProcessLocal signs the
        // file in its place.
        [Fact]
        public void OfflineProcessingWritesTheSignedEnvelopeWithoutAServer()
        {
            string closed = "http://127.0.0.1:1/SalaryDeclaration/20051002";
            string envelope = Path.Combine(output, "offline.xml");
            transmitter.SdcCertificatesInstall(certificates.Client, "secret", certificates.Server, certificates.Ca);
            XMLFileProcessResults offline = transmitter.XMLFileProcess(declaration, Monitoring, true, false, false, closed, true, envelope,
                true, true, certificates.Client, "secret", certificates.Server, certificates.Ca);
            Assert.Equal("", offline.lcError);
            // llMonitoringID is set even though no job key is returned.
            Assert.True(offline.llMonitoringID);
            Assert.Equal("", offline.lcJobKey);
            Assert.Empty(distributor.Jobs);
            XmlDocument written = Load(envelope);
            // Exactly one XML-DSig signature and one DeclareSalaryDeferred element are expected in
            // the envelope.
            Assert.Single(written.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#"));
            Assert.Single(written.GetElementsByTagName("DeclareSalaryDeferred", Elm20Distributor.ServiceTypes));

            string local = Path.Combine(output, "local.xml");
            File.Copy(declaration, local);
            // XMLFileProcessLocal returns the path it was given and overwrites that file with the
            // signed envelope, so its root element becomes Envelope.
            Assert.Equal(local, transmitter.XMLFileProcessLocal(local, true, closed, certificates.Client, "secret", certificates.Server));
            Assert.Equal("Envelope", Load(local).DocumentElement.LocalName);
            Assert.Single(Load(local).GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#"));
        }

        // A certificate that is in no store can't give a token: the declaration isn't sent and
        // lcError tells why, with llMonitoringID set; XMLFileProcessLocal fails and leaves the
        // file unsigned as it was.
        [Fact]
        public void CertificateNotInTheStoresStopsTheDeclaration()
        {
            // A second Certificates makes a new set in another folder. That set is never
            // installed, so no store holds its client certificate.
            Certificates unknown = new Certificates();
            XMLFileProcessResults result = transmitter.XMLFileProcess(declaration, Monitoring, true, false, true, distributor.Url, false, "",
                false, false, unknown.Client, "secret", unknown.Server, unknown.Ca);
            Assert.True(result.llMonitoringID);
            Assert.StartsWith("No X.509 certificate found in CurrentUser\\My", result.lcError);
            Assert.Empty(distributor.Jobs);

            string local = Path.Combine(output, "local.xml");
            File.Copy(declaration, local);
            // The local call throws instead of returning an error text, and the comparison after
            // it shows the copy was not touched.
            Assert.ThrowsAny<Exception>(() => transmitter.XMLFileProcessLocal(local, true, distributor.Url, unknown.Client, "secret", unknown.Server));
            Assert.Equal(File.ReadAllText(declaration), File.ReadAllText(local));
        }

        // The validation filter checks the request against the schemas before it is secured.
        [Fact]
        public void DeclarationThatBreaksTheSchemaIsRefused()
        {
            string broken = Path.Combine(output, "broken.xml");
            // The test depends on declaration.xml containing exactly
            // "<sd:AHV-AVS-Income>78000.00". If it did not, Replace would change nothing and the
            // declaration would pass.
            File.WriteAllText(broken, File.ReadAllText(declaration).Replace("<sd:AHV-AVS-Income>78000.00", "<sd:AHV-AVS-Income>many"));
            // The certificate arguments are empty because validation runs before the request is
            // secured and refuses it first.
            XMLFileProcessResults result = transmitter.XMLFileProcess(broken, Monitoring, false, false, false, distributor.Url, false, "",
                true, false, "", "", "", "");
            Assert.Contains("schema", result.lcError);
        }
    }
}
