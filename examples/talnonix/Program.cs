// Example for talnonix: does the FoxPro host's part. It asks the WebStamp server for each of the four
// option kinds (media, zones, pickup dates, product lists) and prints them; with "xml" it sets
// WriteXmlFile and shows the SOAP request and response each call saved.
//   talnonix.Example.exe <WebStamp URL> <application key> [de|fr|it] [xml]
using System;
using System.IO;
using talnonix.Option;
using talnonix.PostWebstamp;

namespace talnonix.Example {
    static class Program {
        static int Main(string[] args) {
            if (args.Length < 2) {
                Console.WriteLine("usage: talnonix.Example.exe <WebStamp URL> <application key> [de|fr|it] [xml]");
                return 1;
            }
            var language = args.Length > 2 ? (wsws_identification_language)Enum.Parse(typeof(wsws_identification_language), args[2]) : wsws_identification_language.de;
            bool bXml = args.Length > 3 && args[3] == "xml";
            if (bXml) {
                // The host keeps its temporary files in this folder, where the options save by default.
                Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tordenex", "webstamp"));
            }
            try {
                var oMedia = Prepare(new Media(), args, language, bXml);
                foreach (wsws_media m in oMedia.Get()) {
                    Console.WriteLine("Media        " + m.id + " " + m.name);
                }
                Show(oMedia);
                var oZone = Prepare(new Zone(), args, language, bXml);
                foreach (wsws_zone z in oZone.Get()) {
                    Console.WriteLine("Zone         " + z.id + " " + z.name);
                }
                Show(oZone);
                var oPickupDate = Prepare(new PickupDate(), args, language, bXml);
                foreach (wsws_pickup_date d in oPickupDate.Get()) {
                    Console.WriteLine("PickupDate   " + d.date.ToString("yyyy-MM-dd"));
                }
                Show(oPickupDate);
                var oProductList = Prepare(new ProductList(), args, language, bXml);
                foreach (wsws_product_list p in oProductList.Get()) {
                    Console.WriteLine("ProductList  " + p.id + " " + p.customer_type + " " + p.name);
                }
                Show(oProductList);
                oProductList.CustomerTypeNumber = 1;
                foreach (wsws_product_list p in oProductList.Get()) {
                    Console.WriteLine("ProductList (customer type " + oProductList.CustomerType + ")  " + p.id + " " + p.name);
                }
                Show(oProductList);
            } catch (Exception e) {
                Console.WriteLine("Error: " + e.Message);
                return 2;
            }
            return 0;
        }

        static T Prepare<T>(T oOption, string[] args, wsws_identification_language language, bool bXml) where T : Option.Option {
            oOption.Url = args[0];
            oOption.AppKey = args[1];
            oOption.Language = language;
            oOption.WriteXmlFile = bXml;
            return oOption;
        }

        static void Show(Option.Option oOption) {
            if (oOption.WriteXmlFile) {
                Console.WriteLine("  request  " + oOption.XmlRequestWritePathFilename + ":");
                Console.WriteLine("    " + File.ReadAllText(oOption.XmlRequestWritePathFilename));
                Console.WriteLine("  response " + oOption.XmlResponseWritePathFilename + ":");
                Console.WriteLine("    " + File.ReadAllText(oOption.XmlResponseWritePathFilename));
            }
        }
    }
}
