/*
 * Runs the Transmitter calls in the order a host makes them, all on one Transmitter configured
 * from the command line, so every later call works with the settings and state of that same
 * object. DeclareSalary is followed by status polling and then by four result calls. After each
 * result call, Print reads the reply back from the response file under XMLWritePath. The exit code
 * is 1 when arguments are missing, 2 when the declaration is not sent, and 0 otherwise.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;

namespace QuaroLor.Example
{
    /// <summary>
    /// Does the FoxPro host's part for QuaroLor's ELM 4.0 Transmitter: installs the certificates,
    /// pings, checks interoperability, declares a salary file, polls its status and prints the
    /// results of three domains.
    /// usage: QuaroLor.Example.exe &lt;endpoint URL&gt; &lt;certificate folder&gt; [password] [declaration file] [output folder]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only the endpoint URL and the certificate folder are required. Every later argument
            // has a default.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: QuaroLor.Example.exe <endpoint URL> <certificate folder> [password] [declaration file] [output folder]");
                return 1;
            }
            // The output folder is resolved once against the current folder, so XMLWritePath and
            // the log path both point into the same absolute folder.
            var output = Path.GetFullPath(args.Length > 4 ? args[4] : "quarolor-out");
            // The three certificate file names inside the folder are fixed. An empty declaration
            // argument falls back to declaration.xml beside the executable, which lets "" be
            // passed so that the output folder can still be given as the fifth argument.
            var transmitter = new Transmitter
            {
                EndpointURL = args[0],
                ClientCertificatePathFilename = Path.Combine(args[1], "client.pfx"),
                ClientCertificatePassword = args.Length > 2 ? args[2] : "secret",
                ServiceCertificatePathFilename = Path.Combine(args[1], "distributor.cer"),
                CertAuthCertificatePathFilename = Path.Combine(args[1], "ca.cer"),
                RequestXmlFile = args.Length > 3 && args[3] != "" ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "declaration.xml"),
                MonitoringID = "QuaroLor example",
                Online = true,
                XMLWritePath = output,
                RequestOutFileName = "request.xml",
                ResponseOutFileName = "response.xml",
                LogEnabled = true,
                LogPathFilename = Path.Combine(output, "quarolor.log"),
            };

            // The client thumbprint is read only after InstallCertificates has run.
            Console.WriteLine("InstallCertificates: " + transmitter.InstallCertificates(false) + " (client " + transmitter.ClientCertThumbprint + ")");
            Console.WriteLine("Ping: " + transmitter.Ping());
            var interoperability = transmitter.CheckInteroperability();
            // A null result from CheckInteroperability is reported as failed, and the run goes on.
            if (interoperability != null)
                Console.WriteLine("CheckInteroperability: umlauts " + interoperability.UmlautStringIsCorrect + ", first operand " + interoperability.FirstOperandIsCorrect
                    + ", sum " + interoperability.AdditionResult + ", difference " + interoperability.SubtractionResult);
            else
                Console.WriteLine("CheckInteroperability: failed");

            var sent = transmitter.DeclareSalary();
            Console.WriteLine("DeclareSalary: " + sent.IsSuccessful + " " + sent.ErrorMessage + " job key " + transmitter.Jobkey);
            // A failed send returns 2 before any polling or result call.
            if (!sent.IsSuccessful)
                return 2;

            // Polls at most 10 times, one second apart, which is about ten seconds. If the job
            // never finishes and no error comes, the loop simply ends and the result calls still
            // run.
            for (var poll = 0; poll < 10; poll++)
            {
                var status = transmitter.GetStatusFromDeclareSalary();
                Console.WriteLine("GetStatusFromDeclareSalary: finished " + status.Finished + " " + status.Error);
                if (status.Finished || status.Error.Length > 0)
                {
                    Console.WriteLine("  plausibility: " + status.Plausibility.Trim('\uFEFF'));
                    break;
                }
                Thread.Sleep(1000);
            }

            // The literal arguments are example values, passed in the order each result method
            // takes them.
            Print("AHV-AVS", transmitter.GetResultFromDeclareSalaryAHVAVS("key", "password", "001", "1234567"), transmitter);
            Print("UVG-LAA", transmitter.GetResultFromDeclareSalaryUVGLAA("key", "password", "S1234", "Example Insurance", "C-1", "K-1"), transmitter);
            Print("FAK-CAF", transmitter.GetResultFromDeclareSalaryFAKCAF("key", "password", "002", "", "7654321"), transmitter);
            Print("Statistic", transmitter.GetResultFromDeclareSalaryStatistic("key", "password"), transmitter);
            return 0;
        }

        /// <summary>Prints the result and, from the saved reply, the domain's answer.</summary>
        private static void Print(string domain, TransmissionResult result, Transmitter transmitter)
        {
            Console.WriteLine("GetResultFromDeclareSalary " + domain + ": " + result.ResultState + " successful " + result.IsSuccessful + " " + result.Error.Trim());
            var reply = new XmlDocument();
            reply.Load(Path.Combine(transmitter.XMLWritePath, transmitter.ResponseOutFileName));
            // Looks for SalaryResult only in the 20130514 container namespace and prints just the
            // first match.
            var salaryResult = reply.GetElementsByTagName("SalaryResult", "http://www.brirelio.ch/schema/sd/20130514/SalaryDeclarationContainer");
            if (salaryResult.Count > 0)
                Console.WriteLine("  reply: " + salaryResult[0].InnerXml);
        }
    }
}
