/*
 * Checks the option classes Media, Zone, PickupDate and ProductList against a WebStampServer. Each
 * test gets its own server, seeded with one application key, names in three languages and pickup
 * dates, and disposes of it afterwards. Prepare points any option at that server with the right
 * key and language 1 before Get is called. The tests then check the returned items, the fault
 * raised for a wrong key, and the request and response files the interceptors write.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using talnonix.Option;
using talnonix.PostWebstamp;
using WebStamp.StandIn;
using Xunit;

namespace talnonix.Tests {
    /// <summary>Each test asks for options as the FoxPro host does, against a fresh WebStamp stand-in.</summary>
    public class OptionTests : IDisposable {
        readonly WebStampServer oServer = new WebStampServer();

        public OptionTests() {
            oServer.AddApplication("app-key");
            // With LanguageNumber 1, the second of the three names is the one expected back, as
            // the theory rows show.
            oServer.AddMedia(1, "Etikette", "Étiquette", "Etichetta");
            oServer.AddZone(1, "Schweiz", "Suisse", "Svizzera");
            oServer.AddZone(2, "Europa", "Europe", "Europa");
            // The dates are added out of order but are expected back in ascending order.
            oServer.AddPickupDate(new DateTime(2024, 3, 6));
            oServer.AddPickupDate(new DateTime(2024, 3, 5));
            // The string after the id is the customer type that ProductList reports next to the
            // name.
            oServer.AddProductList(10, "pk", "Briefe", "Lettres", "Lettere");
            oServer.AddProductList(20, "gk", "Pakete", "Colis", "Pacchi");
            oServer.Start();
        }

        public void Dispose() {
            oServer.Dispose();
        }

        /// <summary>
        /// The method is generic so that it returns the concrete option type, which lets a test
        /// call that type's Get and read its own item fields. It changes the object it is given and
        /// returns that same object.
        /// </summary>
        T Prepare<T>(T oOption) where T : Option.Option {
            oOption.Url = oServer.Url;
            oOption.AppKey = "app-key";
            oOption.LanguageNumber = 1;
            return oOption;
        }

        // Each option kind through its class, in the language asked.
        [Theory]
        [InlineData("Media", "1 Étiquette")]
        [InlineData("Zone", "1 Suisse|2 Europe")]
        [InlineData("PickupDate", "2024-03-05|2024-03-06")]
        [InlineData("ProductList", "10 Lettres pk|20 Colis gk")]
        public void OptionKindAnswersInTheLanguageAsked(string cKind, string cExpected) {
            string[] aGot;
            switch (cKind) {
                case "Media":
                    aGot = Prepare(new Media()).Get().Select(m => m.id + " " + m.name).ToArray();
                    break;
                case "Zone":
                    aGot = Prepare(new Zone()).Get().Select(z => z.id + " " + z.name).ToArray();
                    break;
                case "PickupDate":
                    // Formatting the dates without a time keeps the comparison to the day.
                    aGot = Prepare(new PickupDate()).Get().Select(d => d.date.ToString("yyyy-MM-dd")).ToArray();
                    break;
                default:
                    aGot = Prepare(new ProductList()).Get().Select(p => p.id + " " + p.name + " " + p.customer_type).ToArray();
                    break;
            }
            // Items are joined with a bar in the order Get returned them, so the order is part of
            // what is checked.
            Assert.Equal(cExpected, string.Join("|", aGot));
        }

        [Fact]
        public void ProductListAsksForTheCustomerTypeOnlyOnceSet() {
            var oProductList = Prepare(new ProductList());
            // With no customer type set, both product lists come back; setting 1 leaves only the
            // list with id 20.
            Assert.Equal(2, oProductList.Get().Length);
            oProductList.CustomerTypeNumber = 1;
            Assert.Equal(new[] { 20 }, oProductList.Get().Select(p => p.id).ToArray());
        }

        [Fact]
        public void WrongApplicationKeyReportsTheServersFault() {
            var oZone = Prepare(new Zone());
            oZone.AppKey = "other-key";
            // The server's fault reaches the caller as a FaultException whose message is the
            // server's own text.
            var e = Assert.Throws<FaultException>(() => oZone.Get());
            Assert.Equal("Invalid application key", e.Message);
        }

        [Fact]
        public void InterceptorsWriteRequestAndResponseOnlyWhenAsked() {
            string cFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(cFolder);
            try {
                var oMedia = Prepare(new Media());
                oMedia.XmlRequestWritePathFilename = Path.Combine(cFolder, "request.xml");
                oMedia.XmlResponseWritePathFilename = Path.Combine(cFolder, "response.xml");
                oMedia.Get();
                // Setting the file names alone writes nothing while WriteXmlFile is false.
                Assert.Empty(Directory.GetFiles(cFolder));

                oMedia.WriteXmlFile = true;
                // The second Get still answers normally and also writes the exchanged request and
                // response to the given files.
                Assert.Equal("Étiquette", oMedia.Get().Single().name);
                string cRequest = File.ReadAllText(oMedia.XmlRequestWritePathFilename);
                Assert.Contains("get_medias_request", cRequest);
                Assert.Contains("<application>app-key</application>", cRequest);
                Assert.Contains("<name>Étiquette</name>", File.ReadAllText(oMedia.XmlResponseWritePathFilename));
            } finally {
                // The folder is removed even when an assertion fails.
                Directory.Delete(cFolder, true);
            }
        }
    }
}
