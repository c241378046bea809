/*
 * Runs two deferred jobs one after the other on a single configured Transmitter. For each job it
 * sends, polls the status through Poll, asks for the result, and prints the answer from the saved
 * reply. The second job reuses the same object, so the job key printed after the second send is
 * read from that object at that point. Transmitter and the other QuaroLor types come from the
 * assembly bound to the Elm40 extern alias. The exit code is 1 when arguments are missing, 2 when
 * either send fails, and 0 otherwise.
 */
extern alias Elm40;
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Elm40::QuaroLor;

namespace QuaroLor.Example
{
    /// <summary>
    /// Does the FoxPro host's part for QuaroLor's ELM 3.0 Transmitter (010): installs the
    /// certificates, pings, checks interoperability, declares a salary file deferred, polls its
    /// status and prints the BVG-LPP contributions, then does the same for a contract
    /// synchronisation.
    /// usage: QuaroLor30.Example.exe &lt;endpoint URL&gt; &lt;certificate folder&gt; [password] [declaration file] [output folder]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The endpoint URL and the certificate folder are required. Password, declaration file
            // and output folder are optional, and the latter two are taken only by position.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: QuaroLor30.Example.exe <endpoint URL> <certificate folder> [password] [declaration file] [output folder]");
                return 1;
            }
            // The output folder becomes an absolute path here, so the log file and the saved
            // request and response files all land in one fixed folder.
            var output = Path.GetFullPath(args.Length > 4 ? args[4] : "quarolor30-out");
            // The certificates are looked up as client.pfx, distributor.cer and ca.cer inside the
            // given folder. An empty declaration argument selects declaration.xml next to the
            // executable.
            var transmitter = new Transmitter
            {
                EndpointURL = args[0],
                ClientCertificatePathFilename = Path.Combine(args[1], "client.pfx"),
                ClientCertificatePassword = args.Length > 2 ? args[2] : "secret",
                ServiceCertificatePathFilename = Path.Combine(args[1], "distributor.cer"),
                CertAuthCertificatePathFilename = Path.Combine(args[1], "ca.cer"),
                RequestXmlFile = args.Length > 3 && args[3] != "" ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "declaration.xml"),
                MonitoringID = "QuaroLor ELM 3.0 example",
                Online = true,
                XMLWritePath = output,
                RequestOutFileName = "request.xml",
                ResponseOutFileName = "response.xml",
                LogEnabled = true,
                LogPathFilename = Path.Combine(output, "quarolor.log"),
            };

            Console.WriteLine("InstallCertificates: " + transmitter.InstallCertificates(false) + " (client " + transmitter.ClientCertThumbprint + ")");
            Console.WriteLine("Ping: " + transmitter.Ping());
            var interoperability = transmitter.CheckInteroperability();
            if (interoperability != null)
                Console.WriteLine("CheckInteroperability: umlauts " + interoperability.UmlautStringIsCorrect + ", first operand " + interoperability.FirstOperandIsCorrect
                    + ", sum " + interoperability.AdditionResult + ", difference " + interoperability.SubtractionResult);
            else
                Console.WriteLine("CheckInteroperability: failed");

            // If this send fails, 2 is returned, and neither the contributions query nor the
            // contract synchronisation runs.
            var sent = transmitter.DeclareSalaryDeferred();
            Console.WriteLine("DeclareSalaryDeferred: " + sent.IsSuccessful + " " + sent.ErrorMessage + " job key " + transmitter.Jobkey);
            if (!sent.IsSuccessful)
                return 2;
            // The status method is passed as a delegate so that Poll calls it afresh on every
            // round.
            Poll("GetStatusFromDeclareSalaryDeferred", transmitter.GetStatusFromDeclareSalaryDeferred);
            // The contract, plan, key and password are example values, passed in the order the
            // method takes them.
            Print("GetContributionsFromDeclareSalary", transmitter.GetContributionsFromDeclareSalary("C-4711", "BVG1", "key", "password"), transmitter);

            // The second job goes through the same Transmitter, so the job key printed here is
            // read after this send.
            sent = transmitter.SychronizeContractDeferred();
            Console.WriteLine("SychronizeContractDeferred: " + sent.IsSuccessful + " " + sent.ErrorMessage + " job key " + transmitter.Jobkey);
            if (!sent.IsSuccessful)
                return 2;
            Poll("GetStatusFromSynchronizeContractDeferred", transmitter.GetStatusFromSynchronizeContractDeferred);
            // This takes the same four arguments, in the same order, as the contributions query
            // above.
            Print("GetResultsFromSynchronizeContract", transmitter.GetResultsFromSynchronizeContract("C-4711", "BVG1", "key", "password"), transmitter);
            return 0;
        }

        /// <summary>Asks for the job's status until it is finished or fails.</summary>
        private static void Poll(string operation, Func<StatusResults> status)
        {
            // Tries at most 10 rounds with a one-second pause between them. If none finishes, Poll
            // returns without a message and the caller carries on to the result call.
            for (var poll = 0; poll < 10; poll++)
            {
                var result = status();
                Console.WriteLine(operation + ": finished " + result.Finished + " " + result.Error);
                // Any non-empty Error ends polling just as Finished does.
                if (result.Finished || result.Error.Length > 0)
                {
                    // Byte order marks are removed from both ends before the plausibility text is
                    // printed.
                    Console.WriteLine("  plausibility: " + result.Plausibility.Trim('\uFEFF'));
                    return;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>Prints the result and, from the saved reply, the BVG-LPP answer.</summary>
        private static void Print(string operation, TransmissionResult result, Transmitter transmitter)
        {
            Console.WriteLine(operation + ": " + result.ResultState + " successful " + result.IsSuccessful + " " + result.Error.Trim());
            var reply = new XmlDocument();
            reply.Load(Path.Combine(transmitter.XMLWritePath, transmitter.ResponseOutFileName));
            // Looks for SalaryResult in the 20090803 container namespace and prints only the first
            // match.
            var salaryResult = reply.GetElementsByTagName("SalaryResult", "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationContainer");
            if (salaryResult.Count > 0)
                Console.WriteLine("  reply: " + salaryResult[0].InnerXml);
        }
    }
}
