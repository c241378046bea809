// Example: does the FoxPro host's part for lorrodex (007) against the PostLogistics stand-in in
// stubs/PostLogistics. Usage: lorrodexExample.exe [output folder] [PDF|PNG] [A5|A6|A7]
using System;
using System.IO;
using lorrodex;

namespace lorrodexExample
{
    class Program
    {
        static void Main(string[] args)
        {
            // Without a first argument the label goes to a lorrodexExample folder under the user's
            // temp directory.
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "lorrodexExample");
            var wrapper = new BarcodeWrapper();
            wrapper.IsLog = true;
            wrapper.UserName = "TU_4711";
            wrapper.Password = "secret";
            wrapper.FrankingLicense = "60012345";
            // FileType and Layout come from the second and third arguments, defaulting to PDF and
            // A6. FileType also gives the saved file's extension below.
            wrapper.FileType = args.Length > 1 ? args[1] : "PDF";
            wrapper.Layout = args.Length > 2 ? args[2] : "A6";
            wrapper.BasicService = "ECO";
            wrapper.AdditionalService1 = "SI";
            // The weight is handed over as text through WeightAsString.
            wrapper.WeightAsString = "2";

            wrapper.SenderNameLine1 = "Muster Handel AG";
            wrapper.SenderStreet = "Bahnhofstrasse 1";
            wrapper.SenderZip = "3000";
            wrapper.SenderCity = "Bern";
            wrapper.SenderCountry = "CH";

            wrapper.RecipientTitle = "Madame";
            wrapper.RecipientNameLine1 = "Sophie Dupont";
            wrapper.RecipientNameLine2 = "Atelier Dupont";
            wrapper.RecipientStreet = "Rue du Lac 12";
            wrapper.RecipientZip = "1003";
            wrapper.RecipientCity = "Lausanne";
            wrapper.RecipientCountry = "CH";
            wrapper.RecipientEmail = "sophie@example.com";

            // Validate runs before BuildLabel. IsValid is only printed, not checked, so BuildLabel
            // and the save run even after a failed validation; the outcome then shows in the saved
            // flag and the error lists.
            wrapper.Validate();
            Console.WriteLine("Validate: IsValid = " + wrapper.IsValid);
            wrapper.BuildLabel();
            // The extension is FileType in lower case, so "PDF" gives label.pdf and "PNG" gives
            // label.png inside the folder.
            string extension = wrapper.FileType.ToLowerInvariant();
            bool saved = wrapper.SaveBinaryLabelAsFile(folder, "label", extension);
            Console.WriteLine("SaveBinaryLabelAsFile: " + saved + " (" + Path.Combine(folder, "label." + extension) + ")");
            Console.WriteLine("IdentCode: " + wrapper.IdentCode);
            // Errors, warnings and exceptions are each printed under their own heading, starting
            // on a new line.
            Console.WriteLine("Errors:" + Environment.NewLine + wrapper.GetErrors());
            Console.WriteLine("Warnings:" + Environment.NewLine + wrapper.GetWarnings());
            Console.WriteLine("Exceptions:" + Environment.NewLine + wrapper.GetExceptions());
            // IsLog was set to true before any other property, and LogFolder is where that logging
            // goes.
            Console.WriteLine("Log folder: " + wrapper.LogFolder);
        }
    }
}
