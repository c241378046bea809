// Example: does the FoxPro ERP's part with brilefen.Yellowbill against the yellowworld stand-in
// (stubs/Yellowworld): sets URLs and credentials, lists the account's invoices, fetches the first
// one with its PDF, lists the biller's downloads, uploads a report file and prints each answer.
//   BrilefenExample.exe VIA_ROOT DESTINATION_ROOT USER PASSWORD BILLER_ID EBILL_ACCOUNT_ID FILE
using System;
using System.IO;
using brilefen;

namespace BrilefenExample
{
    /// <summary>
    /// The object the ERP hands to UploadFilesReport: Data is the path of the file to send.
    /// </summary>
    public class ReportFile
    {
        public string Data { get; set; }
        public string FileType { get; set; }
        public string TransactionID { get; set; }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly seven arguments are needed. A wrong count prints the usage and exits with 2,
            // which keeps it apart from 1 (ErrorGet reported something) and 0 (no error text).
            if (args.Length != 7)
            {
                Console.WriteLine("Usage: BrilefenExample.exe VIA_ROOT DESTINATION_ROOT USER PASSWORD BILLER_ID EBILL_ACCOUNT_ID FILE");
                return 2;
            }
            string via = args[0], destination = args[1], biller = args[4], account = args[5], file = args[6];
            Yellowbill bill = new Yellowbill();
            bill.Username = args[2];
            bill.Password = args[3];
            // Each service gets a Via and a Destination address, made by appending the same .asmx
            // name to the two roots. A root must therefore end with its separator, or the name
            // runs straight into its last segment.
            bill.BillerDownloadServiceVia = via + "BillerDownloadServices.asmx";
            bill.BillerDownloadServiceDestination = destination + "BillerDownloadServices.asmx";
            bill.UploadServiceVia = via + "UploadInvoice.asmx";
            bill.UploadServiceDestination = destination + "UploadInvoice.asmx";
            bill.DownloadServiceVia = via + "DownloadInvoice.asmx";
            bill.DownloadServiceDestination = destination + "DownloadInvoice.asmx";

            // Only the first entry of the open list is used further: its delivery date selects the
            // invoices and PDFs fetched below. Both fetches are skipped when the list is null (a
            // failed call) or empty.
            var open = bill.GetOpenList(account);
            Console.WriteLine("GetOpenList(" + account + "): " + Count(open));
            // A null answer marks a failed call. Count prints it as such and the loop is skipped;
            // the reason is only read at the end through ErrorGet.
            if (open != null)
                foreach (var report in open)
                    Console.WriteLine("  " + report.DeliveryDate.ToString("yyyy-MM-dd") + " " + report.FileType + " x" + report.Count);
            if (open != null && open.Length > 0)
            {
                // GetInvoices and GetPDF get the same account and delivery date, so their answers
                // are the XML invoices and the PDFs of one delivery.
                var invoices = bill.GetInvoices(account, open[0].DeliveryDate);
                Console.WriteLine("GetInvoices(" + open[0].DeliveryDate.ToString("yyyy-MM-dd") + "): " + Count(invoices));
                if (invoices != null)
                    foreach (var invoice in invoices)
                        Console.WriteLine("  " + invoice.Filename + ", " + invoice.Data.Length + " bytes");
                var pdfs = bill.GetPDF(account, open[0].DeliveryDate);
                Console.WriteLine("GetPDF(" + open[0].DeliveryDate.ToString("yyyy-MM-dd") + "): " + Count(pdfs));
                if (pdfs != null)
                    foreach (var pdf in pdfs)
                        Console.WriteLine("  " + pdf.Filename + ", " + pdf.Data.Length + " bytes");
            }

            // The three list calls take the biller id, not the account id. Unlike the invoice
            // fetch above, they run whether or not the open list had entries.
            var invoiceList = bill.GetInvoiceList(biller, false);
            Console.WriteLine("GetInvoiceList(" + biller + "): " + Count(invoiceList));
            if (invoiceList != null)
                foreach (var report in invoiceList)
                    Console.WriteLine("  " + report.DeliveryDate.ToString("yyyy-MM-dd") + " " + report.FileType + " x" + report.Count);
            var protocols = bill.GetProcessProtocolList(biller, false);
            Console.WriteLine("GetProcessProtocolList(" + biller + "): " + Count(protocols));
            if (protocols != null)
                foreach (var protocol in protocols)
                    Console.WriteLine("  " + protocol.CreateDate.ToString("yyyy-MM-dd") + " " + protocol.FileType);
            var registrations = bill.GetRegistrationList(biller, false);
            Console.WriteLine("GetRegistrationList(" + biller + "): " + Count(registrations));
            if (registrations != null)
                foreach (var registration in registrations)
                    Console.WriteLine("  " + registration.CreateDate.ToString("yyyy-MM-dd") + " " + registration.FileType);

            // Data is the file path, not its content. For a file named R123.xml, FileType becomes
            // "XML" and TransactionID "R123". A name without an extension gives an empty FileType.
            ReportFile report1 = new ReportFile { Data = file, FileType = Path.GetExtension(file).TrimStart('.').ToUpperInvariant(), TransactionID = Path.GetFileNameWithoutExtension(file) };
            // The upload gets the biller id and answers one entry per processed invoice, with its
            // state and submit time.
            var processed = bill.UploadFilesReport(report1, biller);
            Console.WriteLine("UploadFilesReport(" + file + "): " + Count(processed));
            if (processed != null)
                foreach (var invoice in processed)
                    Console.WriteLine("  " + invoice.TransactionID + " " + invoice.FileType + " " + invoice.SubmitDate.ToString("yyyy-MM-dd HH:mm") + " " + invoice.ProcessingState);

            // ErrorGet is read once, after every call, and its text alone decides the exit code: 1
            // when it is non-empty, 0 when it is null or empty.
            string errors = bill.ErrorGet();
            Console.WriteLine("ErrorGet: " + (string.IsNullOrEmpty(errors) ? "(none)" : errors));
            return string.IsNullOrEmpty(errors) ? 0 : 1;
        }

        /// <summary>
        /// Count takes Array so that every typed answer array fits. A null answer gives "null (see
        /// ErrorGet)", and an array of three gives "3 item(s)".
        /// </summary>
        private static string Count(Array answer)
        {
            return answer == null ? "null (see ErrorGet)" : answer.Length + " item(s)";
        }
    }
}
