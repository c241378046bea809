using System;
using System.IO;
using System.Reflection;
using Brirelio.Elm.Viewgen.Plugin.Anonymizer.basis;
using Brirelio.Elm.Viewgen.Shared;
using GenericConsole.Tests;
using Xunit;

namespace Brirelio.Elm.Viewgen.Tests
{
    public class ViewgenTests
    {
        private static readonly string Example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example.xml");

        // Runs Viewgen's Main as a user would and returns what it printed.
        private static string Run(out string folder, params string[] args)
        {
            return ProgramRun.InFreshFolder(Assembly.Load("Viewgen"), out folder, args);
        }

        // "statisticsreport" runs the DocInfoReport plugin found beside Viewgen.exe on the
        // example document and prints its facts.
        [Fact]
        public void StatisticsReportPrintsTheDocumentFacts()
        {
            string output = Run(out _, "-p", "statisticsreport", "-x", Example, "-L", "INFO");
            Assert.Contains("ELM version: ELM_4_0", output);
            Assert.Contains("Company: Muster Bau AG", output);
            Assert.Contains("Persons: 2", output);
            Assert.Contains("Meier Anna: 2 salaries", output);
            Assert.Contains("Salaries: 3", output);
            Assert.Contains("Total-AHV-AVS-Incomes: 143000.00", output);
        }

        // -a anonymizes before the plugin runs: the report shows no real names; the anonymized
        // document holds no social insurance number, birth date or street either.
        [Fact]
        public void AnonymizeHidesThePersons()
        {
            string output = Run(out _, "-p", "statisticsreport", "-x", Example, "-a", "-L", "INFO");
            Assert.DoesNotContain("Meier", output);
            Assert.Contains("Lastname 1 Firstname 1: 2 salaries", output);
            Assert.Contains("Persons: 2", output);

            var document = new ViewgenDocument(Example);
            new Anonymizer().Anonymize(document);
            string xml = document.OuterXml;
            Assert.DoesNotContain("756.1234.5678.97", xml);
            Assert.DoesNotContain("1980-05-17", xml);
            Assert.DoesNotContain("Seestrasse", xml);
            Assert.Contains("Muster Bau AG", xml);
        }

        // --log writes the report to the named file instead of the console.
        [Fact]
        public void LogWritesTheReportToTheFile()
        {
            string output = Run(out string folder, "-p", "DocInfoReport", "-x", Example, "--log", "report.log");
            Assert.DoesNotContain("Company:", output);
            using (var reader = new StreamReader(new FileStream(Path.Combine(folder, "report.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string log = reader.ReadToEnd();
                Assert.Contains("Company: Muster Bau AG", log);
            }
        }

        // An unknown plugin shows the usage, a missing -x the hint about the arguments, and a file
        // without an ELM namespace the error.
        [Fact]
        public void WrongArgumentsGiveTheirMessages()
        {
            string unknown = Run(out _, "-p", "nosuchplugin", "-x", Example, "-L", "INFO");
            Assert.Contains("Viewgen.NET", unknown);
            Assert.Contains("DocInfoReport (alias statisticsreport)", unknown);
            Assert.DoesNotContain("Company:", unknown);

            string missing = Run(out _, "-p", "statisticsreport", "-L", "INFO");
            Assert.Contains("Required. Input xml document", missing);
            Assert.Contains("Something might be wrong with the order of your arguments!", missing);

            string other = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(other, File.ReadAllText(Example).Replace("20130514", "20990101"));
            Assert.Contains("ERROR: Not a valid ELM document", Run(out _, "-p", "statisticsreport", "-x", other, "-L", "INFO"));
        }
    }
}
