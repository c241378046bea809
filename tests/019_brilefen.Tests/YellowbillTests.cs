/*
 * Tests the client class against a local YellowworldServer that knows one user, started for each
 * test instance and disposed after it. Files are seeded with server.Add by owner, kind, date and
 * name. The client then lists them by date and fetches each date's files, and uploads are checked
 * through server.Files. Failed calls return null and leave their text in ErrorGet, which stays
 * null when every call succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using brilefen;
using Xunit;
using Yellowworld;

namespace brilefen.Tests
{
    /// <summary>
    /// Runs Yellowbill the way the ERP does, against the yellowworld stand-in started on a free
    /// port; Destination and Via differ, as they do where a request is routed.
    /// </summary>
    public class YellowbillTests : IDisposable
    {
        private static readonly DateTime Day = new DateTime(2026, 12, 1);
        /// <summary>
        /// Only user "erp" with password "secret" is accepted, which Client("wrong") relies on.
        /// </summary>
        private readonly YellowworldServer server = new YellowworldServer(new Dictionary<string, string> { { "erp", "secret" } });

        public YellowbillTests()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Each service gets a Destination from server.Address and a Via from server.Url, so the
        /// two differ for every service.
        /// </summary>
        private Yellowbill Client(string password = "secret")
        {
            return new Yellowbill
            {
                Username = "erp",
                Password = password,
                BillerDownloadServiceDestination = server.Address + "BillerDownloadServices.asmx",
                BillerDownloadServiceVia = server.Url + "BillerDownloadServices.asmx",
                UploadServiceDestination = server.Address + "UploadInvoice.asmx",
                UploadServiceVia = server.Url + "UploadInvoice.asmx",
                DownloadServiceDestination = server.Address + "DownloadInvoice.asmx",
                DownloadServiceVia = server.Url + "DownloadInvoice.asmx",
            };
        }

        private static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        // The biller's invoices, process protocols and registrations are listed and then
        // fetched by the dates the lists give.
        [Fact]
        public void BillerDownloadsListAndFetchTheBillersFiles()
        {
            server.Add("B1", YellowworldServer.Invoice, Day, "INV-1.xml", Bytes("<i>1</i>"));
            server.Add("B1", YellowworldServer.Invoice, Day, "INV-2.xml", Bytes("<i>2</i>"));
            // This invoice is archived and a month older, so it must appear only in the archive
            // list and not in the open one.
            server.Add("B1", YellowworldServer.Invoice, Day.AddMonths(-1), "INV-0.xml", Bytes("<i>0</i>"), archived: true);
            server.Add("B1", YellowworldServer.ProcessProtocol, Day, "P-1.xml", Bytes("<p/>"));
            server.Add("B1", YellowworldServer.Registration, Day.AddDays(-2), "R-1.xml", Bytes("<r/>"));
            Yellowbill bill = Client();

            // false lists the open invoices, and the two files on the same day make one report
            // with Count 2.
            var list = bill.GetInvoiceList("B1", false);
            var report = Assert.Single(list);
            Assert.Equal(Day, report.DeliveryDate);
            Assert.Equal(2, report.Count);
            var invoices = bill.GetInvoice("B1", report.DeliveryDate, false);
            // The files are expected back in the order they were added.
            Assert.Equal(new[] { "INV-1.xml", "INV-2.xml" }, invoices.Select(f => f.Filename));
            Assert.Equal("<i>2</i>", Encoding.UTF8.GetString(invoices[1].Data));
            // true lists the archive, which holds only the older invoice.
            Assert.Equal(Day.AddMonths(-1), Assert.Single(bill.GetInvoiceList("B1", true)).DeliveryDate);

            var protocol = Assert.Single(bill.GetProcessProtocolList("B1", false));
            Assert.Equal("P-1.xml", Assert.Single(bill.GetProcessProtocol("B1", protocol.CreateDate, false)).Filename);
            var registration = Assert.Single(bill.GetRegistrationList("B1", false));
            Assert.Equal("R-1.xml", Assert.Single(bill.GetRegistration("B1", registration.CreateDate, false)).Filename);
            // Null means that no call since the client was made has failed.
            Assert.Null(bill.ErrorGet());
        }

        /// <summary>
        /// A plain class shaped like an ERP object; UploadFilesReport reads its Data, FileType and
        /// TransactionID.
        /// </summary>
        public class ErpInvoice
        {
            public string Data { get; set; }
            public string FileType { get; set; }
            public string TransactionID { get; set; }
        }

        // The ERP hands an object whose Data names the file to send.
        [Fact]
        public void UploadFilesReportSendsTheFileTheErpObjectNames()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Invoice>T-1</Invoice>");

            // Data holds a file path, and what reaches the server is that file's bytes, as the
            // check on server.Files shows.
            var processed = Client().UploadFilesReport(new ErpInvoice { Data = path, FileType = "XML", TransactionID = "T-1" }, "B1");

            var state = Assert.Single(processed);
            Assert.Equal("T-1", state.TransactionID);
            Assert.Equal("XML", state.FileType);
            // The server reports the upload as Processed, and the state carries the ERP's
            // TransactionID and FileType back.
            Assert.Equal("Processed", state.ProcessingState);
            var kept = Assert.Single(server.Files);
            Assert.Equal("B1", kept.Owner);
            Assert.Equal(File.ReadAllBytes(path), kept.Data);
        }

        [Fact]
        public void UploadFilesReportOfAnObjectWithoutTransactionIdGivesNullAndSendsNothing()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Invoice/>");
            Yellowbill bill = Client();

            // An anonymous object without TransactionID makes the call return null and record the
            // missing property in ErrorGet, with nothing sent to the server.
            Assert.Null(bill.UploadFilesReport(new { Data = path, FileType = "XML" }, "B1"));
            Assert.Contains("TransactionID", bill.ErrorGet());
            Assert.Empty(server.Files);
        }

        // The account's open and archived invoices are listed and fetched with their PDFs.
        [Fact]
        public void AccountListsAndFetchesOpenAndArchivedInvoicesWithTheirPdfs()
        {
            DateTime before = Day.AddMonths(-1);
            server.Add("A1", YellowworldServer.Invoice, Day, "INV-1.xml", Bytes("<i>1</i>"));
            // The PDF shares the invoice's date, so GetPDF for that date finds it.
            server.Add("A1", YellowworldServer.Pdf, Day, "INV-1.pdf", Bytes("%PDF-1"));
            server.Add("A1", YellowworldServer.Invoice, before, "INV-0.xml", Bytes("<i>0</i>"), archived: true);
            server.Add("A1", YellowworldServer.Pdf, before, "INV-0.pdf", Bytes("%PDF-0"), archived: true);
            Yellowbill bill = Client();

            var open = Assert.Single(bill.GetOpenList("A1"));
            Assert.Equal(Day, open.DeliveryDate);
            Assert.Equal("INV-1.xml", Assert.Single(bill.GetInvoices("A1", open.DeliveryDate)).Filename);
            Assert.Equal("%PDF-1", Encoding.UTF8.GetString(Assert.Single(bill.GetPDF("A1", open.DeliveryDate)).Data));

            var archived = Assert.Single(bill.GetArchiveList("A1"));
            Assert.Equal(before, archived.DeliveryDate);
            Assert.Equal("INV-0.xml", Assert.Single(bill.GetInvoicesArchive("A1", archived.DeliveryDate)).Filename);
            Assert.Equal("INV-0.pdf", Assert.Single(bill.GetPDFArchive("A1", archived.DeliveryDate)).Filename);
            Assert.Null(bill.ErrorGet());
        }

        // A rejected password gives null, and ErrorGet keeps every fault since the instance was made.
        [Fact]
        public void WrongPasswordGivesNullAndTheFaultsInErrorGet()
        {
            server.Add("A1", YellowworldServer.Invoice, Day, "INV-1.xml", Bytes("<i>1</i>"));
            Yellowbill bill = Client("wrong");

            // Both calls fail authentication and return null.
            Assert.Null(bill.GetOpenList("A1"));
            Assert.Null(bill.GetInvoiceList("A1", false));

            // Splitting on the message gives one more part than it has occurrences, so 3 parts
            // means two authentication faults, one per call, both kept.
            string[] faults = bill.ErrorGet().Split(new[] { "could not be authenticated" }, StringSplitOptions.None);
            Assert.Equal(3, faults.Length);
        }
    }
}
