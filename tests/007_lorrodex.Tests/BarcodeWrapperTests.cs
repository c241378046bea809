/*
 * Exercises BarcodeWrapper end to end. A helper fills every login, service, sender and recipient
 * property, and each test then calls Validate or BuildLabel. The results are read back through
 * SaveBinaryLabelAsFile, IdentCode, IsValid and the error text. Validate and BuildLabel set the
 * wrapper's state; the other members only report what those calls left behind.
 */
using System;
using System.IO;
using lorrodex;
using Xunit;

namespace lorrodex.Tests
{
    public class BarcodeWrapperTests
    {
        // A wrapper filled as the ERP does.
        static BarcodeWrapper Filled(BarcodeWrapper wrapper)
        {
            // The same credentials, service and addresses are set on whichever wrapper is passed
            // in, so a test that needs a fault changes one property afterwards. The wrapper itself
            // is returned so that creating and filling fit in one expression.
            wrapper.UserName = "user";
            wrapper.Password = "secret";
            wrapper.FrankingLicense = "60012345";
            wrapper.BasicService = "ECO";
            wrapper.SenderNameLine1 = "Muster AG";
            wrapper.SenderStreet = "Bahnhofstrasse 1";
            wrapper.SenderZip = "3000";
            wrapper.SenderCity = "Bern";
            wrapper.RecipientNameLine1 = "Sophie Dupont";
            wrapper.RecipientStreet = "Rue du Lac 12";
            wrapper.RecipientZip = "1003";
            wrapper.RecipientCity = "Lausanne";
            return wrapper;
        }

        /// <summary>
        /// Each call gives a new path under the temp folder that does not exist yet, so label files
        /// from separate tests never meet. The "N" format writes the GUID as 32 hex digits with no
        /// dashes.
        /// </summary>
        static string Folder()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        // A complete request gives a PDF label file and an ident code.
        [Fact]
        public void CompleteRequestGivesLabelFileAndIdentCode()
        {
            BarcodeWrapper wrapper = Filled(new BarcodeWrapper());
            string folder = Folder();

            wrapper.BuildLabel();

            // The failure message joins the wrapper's errors and exceptions, so a failed save
            // shows why no label was made.
            Assert.True(wrapper.SaveBinaryLabelAsFile(folder, "label", "pdf"), wrapper.GetErrors() + wrapper.GetExceptions());
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "label.pdf")));
            // The ident code must be exactly 18 digits and nothing else, since the pattern is
            // anchored at both ends.
            Assert.Matches("^[0-9]{18}$", wrapper.IdentCode);
        }

        // An invalid request saves nothing, even where an earlier label of that name lies.
        [Fact]
        public void MissingRecipientZipGivesAnErrorAndNoLabel()
        {
            BarcodeWrapper wrapper = Filled(new BarcodeWrapper());
            // Only the recipient zip is emptied, so the error that is checked for is the one
            // naming Zip.
            wrapper.RecipientZip = "";

            wrapper.Validate();
            wrapper.BuildLabel();

            Assert.False(wrapper.IsValid);
            Assert.Contains("Zip", wrapper.GetErrors());
            // An invalid request leaves IdentCode null even though BuildLabel was still called.
            Assert.Null(wrapper.IdentCode);
            string folder = Folder();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "label.pdf"), "an earlier label");
            // The save must report false even though a label.pdf is already in the folder, so an
            // older file cannot pass as a new label.
            Assert.False(wrapper.SaveBinaryLabelAsFile(folder, "label", "pdf"));
        }

        // The language given to the constructor is the one the service answers in (1: French).
        [Fact]
        public void LanguageFromConstructorCarriesThroughToTheMessages()
        {
            BarcodeWrapper wrapper = Filled(new BarcodeWrapper(1));
            // Emptying only the password is enough for Validate to report missing credentials.
            wrapper.Password = "";

            wrapper.Validate();

            Assert.Contains("Nom d'utilisateur ou mot de passe manquant", wrapper.GetErrors());
        }
    }
}
