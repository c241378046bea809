/*
 * Drives VALBERA through login, page queries, validation import, marking and deleting pages,
 * printing, and error parsing. xUnit builds the class anew for each test, so every test gets its
 * own ValberaServer and VALBERA object, and Dispose stops the server afterwards. The constructor
 * seeds one user, one document with three areas and two pages, starts the server, and then points
 * VALBERA at its form, print and storage URLs. Most calls answer with an XML string that the Xml
 * helper loads for XPath checks, and an empty string is the expected answer when a call fails or
 * finds nothing.
 */
using System;
using System.IO;
using System.Xml;
using selriro_valbera;
using Valbera.StandIn;
using Xunit;

namespace selriro_valbera.Tests {
    /// <summary>Each test runs VALBERA as the FoxPro host does, against a fresh stand-in server.</summary>
    public class ValberaTests : IDisposable {
        /// <summary>
        /// These bounds are wide enough that ListPages3 never drops a seeded page because of its
        /// date.
        /// </summary>
        static readonly DateTime From = new DateTime(1900, 1, 1), Until = new DateTime(2999, 12, 31);
        readonly ValberaServer oServer = new ValberaServer();
        readonly VALBERA oVALBERA = new VALBERA();

        public ValberaTests() {
            oServer.AddUser("anna", "secret");
            // Only do_numero and customer carry VData, which is why ExtractDocumentAreas is
            // expected to give exactly two area elements with a vdata attribute.
            oServer.AddDocument(7, "Auftrag", 1,
                new Area { Name = "do_numero", VData = "do_numero" },
                new Area { Name = "customer", Y = 20, VData = "customer" },
                new Area { Name = "quantity", Y = 40 });
            // The third argument is what GetDocumentIdByOSId later returns for the page. The
            // trailing strings pair a field name with its value: 4711 and 4712 under do_numero,
            // and A and B under do_type, are what GetDocumentById and GetDocumentsXmlByType look
            // up.
            oServer.AddPage("1001", 7, "12", 1, "PEN1", new DateTime(2024, 3, 5, 8, 0, 0), "do_numero", "4711", "do_type", "A", "customer", "Meier AG", "quantity", "12");
            oServer.AddPage("1003", 7, "13", 1, "PEN2", new DateTime(2024, 3, 5, 9, 0, 0), "do_numero", "4712", "do_type", "B", "customer", "Huber GmbH", "quantity", "3");
            oServer.Start();
            oVALBERA.DPCURL = oServer.FormServiceUrl;
            oVALBERA.VALBERAPrintURL = oServer.PrintServiceUrl;
            oVALBERA.VALBERAPrintStorageURL = oServer.StorageUrl;
            oVALBERA.User = "anna";
            oVALBERA.Password = "secret";
        }

        public void Dispose() {
            oServer.Dispose();
        }

        /// <summary>
        /// LoadXml throws on an empty or malformed string, so every call through this helper also
        /// asserts that the answer is well-formed XML.
        /// </summary>
        static XmlDocument Xml(string cXml) {
            var oXml = new XmlDocument();
            oXml.LoadXml(cXml);
            return oXml;
        }

        // Session and document queries.
        [Fact]
        public void LoggedInUserFindsDocumentsAndPages() {
            Assert.True(oVALBERA.logUser());
            Assert.True(oVALBERA.IsConnected());
            Assert.Equal("7", oVALBERA.FindDocumentId("Auftrag"));
            Assert.Equal("Auftrag", oVALBERA.DocumentName("7"));
            // Both seeded pages come back for these arguments, and their page elements carry no
            // pageId attribute.
            XmlDocument oPages = Xml(oVALBERA.ListPages3("XML", 2, true, From, Until));
            Assert.Equal(2, oPages.SelectNodes("/result/page").Count);
            Assert.Null(oPages.SelectSingleNode("/result/page/@pageId"));
            // 4712 is the do_numero value of the second page, so this lookup answers with that
            // page's OS id, 1003.
            Assert.Equal("1003", oVALBERA.GetDocumentById(4712));
            Assert.Equal("13", oVALBERA.GetDocumentIdByOSId("1003"));
            Assert.Equal("7", oVALBERA.GetBookIdByOSId("1001"));
            // Only the page whose do_type is B matches, which gives a single page element.
            XmlDocument oByType = Xml(oVALBERA.GetDocumentsXmlByType("B", 2));
            Assert.Equal("1003", oByType.SelectSingleNode("/result/page/@OSId").Value);
            Assert.Equal(1, oByType.SelectNodes("/result/page").Count);
            oVALBERA.Logout();
            Assert.False(oVALBERA.IsConnected());
        }

        [Fact]
        public void WrongPasswordLogsNobodyIn() {
            Assert.False(oVALBERA.logUserManual("anna", "guess"));
            Assert.False(oVALBERA.IsConnected());
            // After a failed login, queries answer with an empty string rather than with XML.
            Assert.Equal(string.Empty, oVALBERA.ListDocuments("XML"));
        }

        // Page data, validation, extracted and deleted pages.
        [Fact]
        public void PageDataIsFlattenedValidatedMarkedAndDeleted() {
            Assert.True(oVALBERA.logUser());
            XmlDocument oData = Xml(oVALBERA.ExtractPageData("1001", "XML", false, "", false, "", false, false, false));
            // Field values come back as OSDATA elements directly under result, with no Data
            // wrapper, and docId names the document by its name.
            Assert.Null(oData.SelectSingleNode("/result/Data"));
            Assert.Equal("Auftrag", oData.SelectSingleNode("/result/OSDATA[@Name='quantity']/@docId").Value);

            // In these rows a non-empty valid is expected to replace the stored value: after the
            // import, quantity reads 15, while customer keeps Meier AG because its valid is empty.
            // The unnamed c elements pad each row.
            string cRows = "<VFPData><c_doc_datas><name>quantity</name><value>12 </value><c/><c/><c/><c/><c/><valid>15</valid></c_doc_datas>"
                + "<c_doc_datas><name>customer</name><value>Meier AG</value><c/><c/><c/><c/><c/><valid></valid></c_doc_datas></VFPData>";
            Assert.NotEqual(string.Empty, oVALBERA.ImportValidation("1001", cRows));
            oData = Xml(oVALBERA.ExtractPageData("1001", "XML", false, "", true, "", false, false, false));
            Assert.Equal("15", oData.SelectSingleNode("/result/OSDATA[@Name='quantity']/@Value").Value);
            Assert.Equal("Meier AG", oData.SelectSingleNode("/result/OSDATA[@Name='customer']/@Value").Value);

            XmlDocument oAreas = Xml(oVALBERA.ExtractDocumentAreas(7, "XML"));
            Assert.Equal(2, oAreas.SelectNodes("/result/area[@vdata]").Count);
            Assert.Null(oAreas.SelectSingleNode("/result/areas"));

            // Once 1001 is marked as extracted, 1003 is the first page these arguments list.
            Assert.NotEqual(string.Empty, oVALBERA.SetExtracted("1001", true));
            Assert.Equal("1003", Xml(oVALBERA.ListPages3("XML", 0, false, From, Until)).SelectSingleNode("/result/page/@OSId").Value);
            // After the deletion one page remains, and GetFormInfo answers empty for the deleted
            // page.
            Assert.NotEqual(string.Empty, oVALBERA.DeletePage("1003"));
            Assert.Equal(1, Xml(oVALBERA.ListPages3("XML", 2, false, From, Until)).SelectNodes("/result/page").Count);
            Assert.Equal(string.Empty, oVALBERA.GetFormInfo("1003"));
        }

        // Print to PDF and download it; print a prefilled form and download the printed file;
        // a printed file that does not appear is polled for until the time is up.
        [Fact]
        public void PrintedPdfAndFormAreDownloaded() {
            Assert.True(oVALBERA.logUser());
            // XMLDownloadPdf picks the PDF URL out of PrintToPdf's XML answer. DownloadFile, given
            // an empty name, returns a local path that is then read.
            string cPdfUrl = oVALBERA.XMLDownloadPdf(oVALBERA.PrintToPdf("1001", "12", true));
            string cPdf = File.ReadAllText(oVALBERA.DownloadFile(cPdfUrl, ""));
            Assert.StartsWith("%PDF", cPdf);
            Assert.Contains("(customer: Meier AG)", cPdf);
            // An unknown page gives an empty URL rather than an exception.
            Assert.Equal(string.Empty, oVALBERA.XMLDownloadPdf(oVALBERA.PrintToPdf("9999", "12", true)));

            // PreparePrefilledData turns rows of f, n and v into the data that printFormById
            // sends. As a result, customer is printed as Keller, while quantity, which is not
            // prefilled, appears only as its name.
            string cData = oVALBERA.PreparePrefilledData("<VFPData><c_prefilled><f>7</f><n>customer</n><v>Keller</v></c_prefilled></VFPData>");
            string cPrint = oVALBERA.printFormById(oVALBERA.DPCURL, "anna", "secret", 7, 1, cData);
            // The prefix attribute of the print answer begins the printed file's name under the
            // user's print folder, which is what the URL check below relies on.
            string cPrefix = Xml(cPrint).DocumentElement.GetAttribute("prefix");
            // The second argument bounds how long XMLDownloadFile polls. It is 10 here and 3
            // below, where a prefix that never appears leads to an empty answer.
            string cPsUrl = oVALBERA.XMLDownloadFile(cPrint, 10);
            Assert.StartsWith(oServer.StorageUrl + "annaprint/" + cPrefix, cPsUrl);
            string cPs = File.ReadAllText(oVALBERA.DownloadFile(cPsUrl, "form.ps"));
            Assert.Contains("(customer: Keller)", cPs);
            Assert.Contains("(quantity)", cPs);
            // With a wrong password, the print answer holds no file URL to find.
            Assert.Equal(string.Empty, oVALBERA.XMLDownloadFile(oVALBERA.printFormById(oVALBERA.DPCURL, "anna", "guess", 7, 1, cData), 10));
            Assert.Equal(string.Empty, oVALBERA.XMLDownloadFile("<result prefix=\"0_\"/>", 3));
        }

        [Fact]
        public void ServerErrorAnswerIsRecognisedAndItsErrorLineRemoved() {
            Assert.True(oVALBERA.logUser());
            // 9999 matches no page, so the full answer carries an Error element with a nonzero
            // code.
            string cAnswer = oVALBERA.SetExtractedXMLFull("9999", true);
            Assert.True(oVALBERA.XMLError(cAnswer));
            Assert.NotNull(Xml(cAnswer).SelectSingleNode("/result/Error[@code!='0']"));
            // XMLRemoveErrorLine keeps the result root and drops only its Error child.
            XmlDocument oRemoved = Xml(oVALBERA.XMLRemoveErrorLine(cAnswer));
            Assert.Equal("result", oRemoved.DocumentElement.Name);
            Assert.Null(oRemoved.SelectSingleNode("/result/Error"));
            // SetExtracted gives an empty string where SetExtractedXMLFull gives the error XML.
            Assert.Equal(string.Empty, oVALBERA.SetExtracted("9999", true));
            Assert.False(oVALBERA.XMLError(oVALBERA.SetExtractedXMLFull("1001", true)));
            // An empty answer also counts as an error.
            Assert.True(oVALBERA.XMLError(""));
        }
    }
}
