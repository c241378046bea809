// Does the FoxPro ERP's part with welmelix (014), the ELM 2.0 transmitter, against an ELM 2.0
// distributor (the stand-in of stubs/): installs the certificates, checks that the distributor
// answers, sends a declaration online and checks its status, prepares it offline, and prints what
// each call returns.
//   welmelix.Example.exe <distributor URL> <certificate folder> [declaration.xml] [output folder]
// The certificate folder holds ca.cer, client.pfx and distributor.cer (password "secret"), as
// stubs/Elm/make-certs.sh makes them.
using System;
using System.IO;
using Ch.Brirelio.Transmitter;

namespace WelmelixExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With fewer than two arguments, usage is printed and Main returns. Main is void, so
            // the exit code stays 0.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: welmelix.Example.exe <distributor URL> <certificate folder> [declaration.xml] [output folder]");
                return;
            }
            string url = args[0];
            // The certificate, declaration and output paths are made absolute against the current
            // directory before they are handed to the transmitter.
            string client = Path.GetFullPath(Path.Combine(args[1], "client.pfx"));
            string server = Path.GetFullPath(Path.Combine(args[1], "distributor.cer"));
            string ca = Path.GetFullPath(Path.Combine(args[1], "ca.cer"));
            // The default declaration sits next to the executable (BaseDirectory), while the
            // default output folder is relative to the current directory.
            string declaration = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "declaration.xml"));
            string output = Path.GetFullPath(args.Length > 3 ? args[3] : "welmelix-output");
            Directory.CreateDirectory(output);

            Transmitter transmitter = new Transmitter();
            // Logging, the schema path and the working mode are set before any other transmitter
            // call. The log goes into the output folder as welmelix.csv.
            transmitter.SdcLogParamDefine(2, Path.Combine(output, "welmelix.csv"));
            transmitter.SdcSchemaPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas"));
            transmitter.SdcWorkingMode(2);

            // The client certificate is opened with the password "secret", and every call below
            // passes the same four certificate values.
            Console.WriteLine("SdcCertificatesInstall: " + transmitter.SdcCertificatesInstall(client, "secret", server, ca));
            Console.WriteLine("SdcAccessibility: " + transmitter.SdcAccessibility("Grüezi ELM", url));

            // The answer's fields are printed as the distributor returned them, with its time in
            // sortable "s" format.
            InteroperabilityResults interoperability = transmitter.SdcInteroperability("TEST-ERP-001", "ÄÖÜ", 1234.55, 234.5, DateTime.Now, url, client, "secret", server, ca);
            Console.WriteLine("SdcInteroperability: umlauts '" + interoperability.lcUmlautString + "', distributor time " + interoperability.ldDateTime.ToString("s")
                + ", first operand correct " + interoperability.llFirstOperandIsCorrect + ", sum " + interoperability.lnAdditionResult
                + ", difference " + interoperability.lnSubtractionResult + ", error '" + interoperability.lcError + "'");

            // The online run returns a context and a job key, which SdcStatusCheck takes next to
            // ask about that job.
            XMLFileProcessResults online = transmitter.XMLFileProcess(declaration, "TEST-ERP-001", true, true, true, url, true, Path.Combine(output, "online-envelope.xml"),
                false, true, client, "secret", server, ca);
            Print("XMLFileProcess online", online);

            StatusResults status = transmitter.SdcStatusCheck(online.lcContext, online.lcJobKey, url, client, "secret", server, ca);
            Console.WriteLine("SdcStatusCheck: finished " + status.llFinished + ", response ID " + status.lcResponseID + ", error '" + status.lcError + "'");
            // A non-empty lcPlausibility is taken as a file path, and its content is printed below
            // the path.
            if (status.lcPlausibility.Length > 0)
                Console.WriteLine("  plausibility (" + status.lcPlausibility + "):" + Environment.NewLine + File.ReadAllText(status.lcPlausibility));

            string offlineEnvelope = Path.Combine(output, "offline-envelope.xml");
            // The offline run writes its envelope to offlineEnvelope, and File.Exists then checks
            // that the file is there. It uses the same declaration and certificates as the online
            // run but different flags.
            XMLFileProcessResults offline = transmitter.XMLFileProcess(declaration, "TEST-ERP-001", true, false, false, url, true, offlineEnvelope,
                true, false, client, "secret", server, ca);
            Print("XMLFileProcess offline", offline);
            Console.WriteLine("  signed envelope written to " + offlineEnvelope + (File.Exists(offlineEnvelope) ? "" : " (missing)"));
        }

        /// <summary>
        /// Prints all fields of one XMLFileProcess answer on a single line, each text field in
        /// quotes so empty values show.
        /// </summary>
        private static void Print(string call, XMLFileProcessResults results)
        {
            Console.WriteLine(call + ": monitoring ID " + results.llMonitoringID + ", file '" + results.lcXMLProcessedFile + "', context '" + results.lcContext
                + "', job key '" + results.lcJobKey + "', error '" + results.lcError + "'");
        }
    }
}
