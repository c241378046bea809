// Example for selriro_valbera: does what the FoxPro ERP does over COM, against the VALBERA stand-in
// (stubs/Valbera) or a real server:
//   selriro_valbera.Example.exe DPCURL VALBERAPrintURL VALBERAPrintStorageURL user password [OSId to delete]
using System;
using System.IO;
using System.Xml;
using selriro_valbera;

namespace selriro_valbera.Example {
    static class Program {
        /// <summary>
        /// The value is joined by string concatenation, so a null value prints as nothing after the
        /// colon.
        /// </summary>
        static void Show(string cWhat, object oValue) {
            Console.WriteLine(cWhat + ": " + oValue);
        }

        static int Main(string[] args) {
            // The first five arguments are required, and a sixth OSId is optional. The exit code
            // is 2 for wrong usage, 1 when logUser fails, and 0 after a full run.
            if (args.Length < 5) {
                Console.WriteLine("usage: selriro_valbera.Example.exe DPCURL VALBERAPrintURL VALBERAPrintStorageURL user password [OSId to delete]");
                return 2;
            }
            // URLs and credentials are set on the object first. Every later call runs only after
            // logUser has returned true.
            var oVALBERA = new VALBERA();
            oVALBERA.DPCURL = args[0];
            oVALBERA.VALBERAPrintURL = args[1];
            oVALBERA.VALBERAPrintStorageURL = args[2];
            oVALBERA.User = args[3];
            oVALBERA.Password = args[4];

            // Session and document queries
            bool bLogged = oVALBERA.logUser();
            Show("logUser", bLogged);
            if (!bLogged) {
                return 1;
            }
            Show("IsConnected", oVALBERA.IsConnected());
            Show("ListDocuments", oVALBERA.ListDocuments("XML"));
            var oDocs = new XmlDocument();
            // ListDocuments is called a second time for parsing. The docName attribute of the
            // first doc element under result is the name that is looked up by id and name below.
            oDocs.LoadXml(oVALBERA.ListDocuments("XML"));
            string cDocName = ((XmlElement)oDocs.SelectSingleNode("/result/doc")).GetAttribute("docName");
            string cDocId = oVALBERA.FindDocumentId(cDocName);
            Show("FindDocumentId(" + cDocName + ")", cDocId);
            Show("FindDocumentName(" + cDocName + ")", oVALBERA.FindDocumentName(cDocName));
            Show("DocumentName(" + cDocId + ")", oVALBERA.DocumentName(cDocId));
            // The date range 1900 to 2999 takes in every page. The first page element gives the
            // OSId and book number that the form lookups, data extraction and printing below all
            // use.
            string cPages = oVALBERA.ListPages3("XML", 2, true, new DateTime(1900, 1, 1), new DateTime(2999, 12, 31));
            Show("ListPages3", cPages);
            var oPages = new XmlDocument();
            oPages.LoadXml(cPages);
            var oPage = (XmlElement)oPages.SelectSingleNode("/result/page");
            string cOSId = oPage.GetAttribute("OSId");
            string cBook = oPage.GetAttribute("bookNumber");
            Show("GetFormInfo(" + cOSId + ")", oVALBERA.GetFormInfo(cOSId));
            Show("GetBookIdByOSId(" + cOSId + ")", oVALBERA.GetBookIdByOSId(cOSId));
            Show("GetDocumentIdByOSId(" + cOSId + ")", oVALBERA.GetDocumentIdByOSId(cOSId));
            // cData is kept. It is searched here for the do_numero and do_type rows, printed again
            // under Page data, and turned into the validation XML.
            string cData = oVALBERA.ExtractPageData(cOSId, "XML", false, "", false, "", false, false, false);
            var oData = new XmlDocument();
            oData.LoadXml(cData);
            var oNumero = (XmlElement)oData.SelectSingleNode("/result/OSDATA[@Name='do_numero']");
            var oType = (XmlElement)oData.SelectSingleNode("/result/OSDATA[@Name='do_type']");
            // Each lookup runs only when its OSDATA row exists. do_numero's Value is converted to
            // an int, so it must be numeric text.
            if (oNumero != null) {
                Show("GetDocumentById(" + oNumero.GetAttribute("Value") + ")", oVALBERA.GetDocumentById(Convert.ToInt32(oNumero.GetAttribute("Value"))));
            }
            if (oType != null) {
                Show("GetDocumentsXmlByType(" + oType.GetAttribute("Value") + ")", oVALBERA.GetDocumentsXmlByType(oType.GetAttribute("Value"), 2));
            }
            Show("GetDocumentsXmlByForm(" + cDocName + ")", oVALBERA.GetDocumentsXmlByForm(cDocName, 2));

            // Page data
            int nDocId = Convert.ToInt32(cDocId);
            Show("ExtractDocumentAreas(" + nDocId + ")", oVALBERA.ExtractDocumentAreas(nDocId, "XML"));
            Show("ExtractDocumentAreasXMLFull(" + nDocId + ")", oVALBERA.ExtractDocumentAreasXMLFull(nDocId, "XML"));
            Show("ExtractDocumentAreasOsType(" + nDocId + ")", oVALBERA.ExtractDocumentAreasOsType(nDocId, "XML"));
            Show("ExtractPageBackground(" + nDocId + ", 1) length", oVALBERA.ExtractPageBackground(nDocId, 1).Length);
            Show("ExtractPageData(" + cOSId + ")", cData);
            Show("ExtractPageDataXMLFull(" + cOSId + ")", oVALBERA.ExtractPageDataXMLFull(cOSId, "XML", false, "", false, "", false, false, false));
            // The ERP sends back the page's rows with its corrected value in the eighth column.
            string cValidation = "<VFPData>";
            // Each OSDATA row becomes one c_doc_datas record with its name and value, six empty
            // elements, and validvalue last. Only the row named quantity gets "15": a row with
            // Name "quantity" and Value "12" is sent with value 12 and validvalue 15.
            foreach (XmlElement oOsData in oData.SelectNodes("/result/OSDATA")) {
                string cValue = oOsData.GetAttribute("Value");
                cValidation += "<c_doc_datas><name>" + oOsData.GetAttribute("Name") + "</name><value>" + cValue + "</value>"
                    + "<confidence/><tag/><validated/><dynamicdata/><docid/><validvalue>" + (oOsData.GetAttribute("Name") == "quantity" ? "15" : "") + "</validvalue></c_doc_datas>";
            }
            cValidation += "</VFPData>";
            Show("ImportValidation(" + cOSId + ")", oVALBERA.ImportValidation(cOSId, cValidation));
            // This is the first ExtractPageData call again, but with its fifth argument set to
            // true. It runs after ImportValidation, so its answer can be set against the earlier
            // one.
            Show("ExtractPageData validated", oVALBERA.ExtractPageData(cOSId, "XML", false, "", true, "", false, false, false));
            Show("SetExtracted(" + cOSId + ", true)", oVALBERA.SetExtracted(cOSId, true));
            // After SetExtracted, the page list is asked for again with 0 in place of the earlier
            // 2.
            Show("ListPages3 not extracted", oVALBERA.ListPages3("XML", 0, true, new DateTime(1900, 1, 1), new DateTime(2999, 12, 31)));
            Show("SetExtractedXMLFull(" + cOSId + ", false)", oVALBERA.SetExtractedXMLFull(cOSId, false));
            // Deletion runs only when a sixth argument is given. The same OSId goes to DeletePage
            // and then to DeletePageXMLFull, so the second call shows the answer for a page
            // already deleted.
            if (args.Length > 5) {
                Show("DeletePage(" + args[5] + ")", oVALBERA.DeletePage(args[5]));
                Show("DeletePageXMLFull(" + args[5] + ") again", oVALBERA.DeletePageXMLFull(args[5]));
            }

            // Print and download
            string cPdf = oVALBERA.PrintToPdf(cOSId, cBook, true);
            Show("PrintToPdf(" + cOSId + ", " + cBook + ")", cPdf);
            Show("PrintToPdfFull(" + nDocId + ", " + cBook + ", false)", oVALBERA.PrintToPdfFull(nDocId, cBook, false));
            string cPdfUrl = oVALBERA.XMLDownloadPdf(cPdf);
            Show("XMLDownloadPdf", cPdfUrl);
            string cPdfFile = oVALBERA.DownloadFile(cPdfUrl, "");
            Show("DownloadFile", cPdfFile + " (" + new FileInfo(cPdfFile).Length + " bytes)");
            // The prefill rows are XML, so the ampersand in the value is written as &amp;. Both
            // rows carry the document id as formid.
            string cPrefilled = oVALBERA.PreparePrefilledData("<VFPData>"
                + "<c_prefilled><formid>" + nDocId + "</formid><name>customer</name><value>Keller &amp; Co</value></c_prefilled>"
                + "<c_prefilled><formid>" + nDocId + "</formid><name>do_numero</name><value>4800</value></c_prefilled></VFPData>");
            Show("PreparePrefilledData", cPrefilled);
            // printFormById gets the DPC URL and credentials read back from the object itself. Its
            // answer is turned into a URL by XMLDownloadFile, saved as form.ps, and printed as
            // text.
            string cPrint = oVALBERA.printFormById(oVALBERA.DPCURL, oVALBERA.User, oVALBERA.Password, nDocId, 1, cPrefilled);
            Show("printFormById", cPrint);
            string cPsUrl = oVALBERA.XMLDownloadFile(cPrint, 10);
            Show("XMLDownloadFile", cPsUrl);
            string cPsFile = oVALBERA.DownloadFile(cPsUrl, "form.ps");
            Show("DownloadFile", cPsFile);
            Console.WriteLine(File.ReadAllText(cPsFile));

            // IsConnected is printed after Logout to show the session state once it has ended.
            oVALBERA.Logout();
            Show("IsConnected after Logout", oVALBERA.IsConnected());
            return 0;
        }
    }
}
