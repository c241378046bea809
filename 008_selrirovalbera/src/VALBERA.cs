/*
 * Wraps two SOAP proxies, a forms service in oVALBERA and a print service in oVALBERAPrint, and
 * turns their XML string replies into trimmed XML or simple values. Each public method hands off
 * to a private underscore method. Most private methods fetch the untouched reply through an
 * "XMLFull" variant, test it with XMLError, strip /result/Error with XMLRemoveErrorLine, then
 * reshape it with XmlDocument. Callers set DPCURL and VALBERAPrintURL and log in before other
 * calls; the proxies, their URLs, the credentials and the cookie container are shared by every
 * call on one instance. Service failure comes back as an empty string or false, while parse and
 * network exceptions are not caught.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
namespace selriro_valbera {
    public class VALBERA {
        /// <summary>
        /// Backing value for DPCURL; its setter also copies it into oVALBERA.Url, so the two stay
        /// equal.
        /// </summary>
        private string cURL = string.Empty;
        private string cPrintURL = string.Empty;
        /// <summary>
        /// Always stored with a trailing '/' by the VALBERAPrintStorageURL setter, because
        /// _XMLDownloadFile appends folder names to it directly.
        /// </summary>
        private string cPrintStorageURL = string.Empty;
        private string cUser = string.Empty;
        private string cPassword = string.Empty;
        /// <summary>
        /// Temp path plus "tordenex" and a separator, so a bare file name can be appended.
        /// _DownloadFile creates the folder on first use.
        /// </summary>
        private string cTempFolder = Path.GetTempPath()+"tordenex"+Path.DirectorySeparatorChar;
        public VALBERA_WS_PRINT.IFormMakerServiceservice oVALBERAPrint;
        public VALBERA_WS.IFmsWsServiceservice oVALBERA;
        public VALBERA() {
            this.oVALBERA = new selriro_valbera.VALBERA_WS.IFmsWsServiceservice();
            this.oVALBERAPrint = new selriro_valbera.VALBERA_WS_PRINT.IFormMakerServiceservice();
            // 7500 ms applies only to the forms proxy; the print proxy keeps its own default
            // timeout.
            this.oVALBERA.Timeout = 7500;
            // Keeps cookies the service returns across calls made on this instance.
            this.oVALBERA.CookieContainer = new CookieContainer();
        }
        public string DPCURL {
            get{ return this.cURL;}
            set{
                // Calls value.ToString(), so a null value throws NullReferenceException instead of
                // clearing the URL.
                this.cURL = value.ToString();
                oVALBERA.Url = this.cURL;
            }
        }
        public string VALBERAPrintURL {
            get { return this.cPrintURL; }
            set {
                this.cPrintURL = value.ToString();
                oVALBERAPrint.Url = this.cPrintURL;
            }
        }
        public string VALBERAPrintStorageURL {
            get { return this.cPrintStorageURL; }
            set {
                // _CheckServerPath reads the last character, so an empty value throws; any
                // non-empty value comes out ending in '/'.
                this.cPrintStorageURL = _CheckServerPath(value.ToString());
            }
        }
        public string User {
            get { return this.cUser; }
            // Stored only; logUser sends it, and _XMLDownloadFile uses it to name the storage
            // folder as User + "print".
            set { this.cUser = value.ToString(); }
        }
        public string Password {
            get { return this.cPassword; }
            // Stored only, and read only by logUser.
            set { this.cPassword = value.ToString(); }
        }

        /// <summary>
        /// Returns only the areas that carry a vdata attribute, lifted directly under result, or
        /// empty when the service reports an error.
        /// </summary>
        public string ExtractDocumentAreas(int docId, string outFormat) {
            string cResult = string.Empty;
            cResult = this._ExtractDocumentAreas(docId, outFormat);
            return cResult;
        }
        /// <summary>
        /// Returns the service reply unchanged, Error node included, with no error check.
        /// </summary>
        public string ExtractDocumentAreasXMLFull(int docId, string outFormat) {
            string cResult = string.Empty;
            cResult = this._ExtractDocumentAreasXMLFull(docId, outFormat);
            return cResult;
        }
        /// <summary>
        /// Passes straight to the service; nothing here checks the reply for errors or reshapes it.
        /// </summary>
        public string ExtractDocumentAreasOsType(int DocId, string OutFormat) {
            string cResult = string.Empty;
            cResult = this._ExtractDocumentAreasOsType(DocId, OutFormat);
            return cResult;
            
        }
        /// <summary>
        /// Raw service reply for one page background, with no error check.
        /// </summary>
        public string ExtractPageBackground(int docId, int pagePosition) {
            string cResult = string.Empty;
            cResult = this._ExtractPageBackground(docId, pagePosition);
            return cResult;
        }
        /// <summary>
        /// Document list without its part elements; empty on a service error.
        /// </summary>
        public string ListDocuments(string outFormat) {
            string cResult = string.Empty;
            cResult = this._ListDocuments(outFormat);
            return cResult;
        }
        /// <summary>
        /// Raw document list; _IsConnected uses it as a connection probe.
        /// </summary>
        public string ListDocumentsXMLFull(string outFormat) {
            string cResult = string.Empty;
            cResult = this._ListDocumentsXMLFull(outFormat);
            return cResult;
        }
        /// <summary>
        /// Reply to the delete with the Error node removed, or empty when the service reports an
        /// error.
        /// </summary>
        public string DeletePage(string OSId) {
            string cResult = string.Empty;
            cResult = this._DeletePage(OSId);
            return cResult;
        }
        /// <summary>
        /// Raw delete reply, Error node included.
        /// </summary>
        public string DeletePageXMLFull(string OSId) {
            string cResult = string.Empty;
            cResult = this._DeletePageXMLFull(OSId);
            return cResult;

        }
        /// <summary>
        /// Maps a document id to its name using a fresh ListDocuments call each time.
        /// </summary>
        public string DocumentName(string cDocId) {
            string cResult = string.Empty;
            cResult = this._DocumentName(cDocId);
            return cResult;
        }
        /// <summary>
        /// See _DownloadFile; the returned path points into the tordenex temp folder.
        /// </summary>
        public string DownloadFile(string cFileUrl, string cTargetFileName) {
            string cResult = string.Empty;
            cResult = this._DownloadFile(cFileUrl, cTargetFileName);
            return cResult;
        }
        /// <summary>
        /// Flattened page data, with Version, Picture, covelusUsers and PageInfo removed and OSDATA
        /// attributes filled out.
        /// </summary>
        public string ExtractPageData(string OSId, string outFormat, bool picture, string pictureFormat, bool validated, string validatedVersion, bool fileData, bool fileSrc, bool setExtracted) {
            string cResult = string.Empty;
            cResult = this._ExtractPageData(OSId, outFormat, picture, pictureFormat, validated, validatedVersion, fileData, fileSrc, setExtracted);
            return cResult;
        }
        /// <summary>
        /// Raw page data reply; _GetFormInfo builds on this.
        /// </summary>
        public string ExtractPageDataXMLFull(string OSId, string outFormat, bool picture, string pictureFormat, bool validated, string validatedVersion, bool fileData, bool fileSrc, bool setExtracted) {
            string cResult = string.Empty;
            cResult = this._ExtractPageDataXMLFull(OSId, outFormat, picture, pictureFormat, validated, validatedVersion, fileData, fileSrc, setExtracted);
            return cResult;
        }
        /// <summary>
        /// Reverse of DocumentName: returns the docId of the first document whose docName matches
        /// exactly.
        /// </summary>
        public string FindDocumentId(string cDocName) {
            string cResult = string.Empty;
            cResult = this._FindDocumentId(cDocName);
            return cResult;
        }
        /// <summary>
        /// True only when some document has exactly this docName.
        /// </summary>
        public bool FindDocumentName(string cDocName) {
            bool bResult = false;
            bResult = this._FindDocumentName(cDocName);
            return bResult;
        }
        /// <summary>
        /// Returns the docId attribute that GetFormInfo collected onto its Info element.
        /// </summary>
        public string GetBookIdByOSId(string OSId) {
            string cResult = string.Empty;
            cResult = this._GetBookIdByOSId(OSId);
            return cResult;
        }
        /// <summary>
        /// Scans every page's data for a do_numero field equal to nDoNumero and returns that page's
        /// OSId.
        /// </summary>
        public string GetDocumentById(int nDoNumero) {
            string cResult = string.Empty;
            cResult = this._GetDocumentById(nDoNumero);
            return cResult;
        }
        /// <summary>
        /// Returns the bookNumber attribute of the listed page whose OSId matches.
        /// </summary>
        public string GetDocumentIdByOSId(string cOSId) {
            string cResult = string.Empty;
            cResult = this._GetDocumentIdByOSId(cOSId);
            return cResult;
        }
        /// <summary>
        /// Page list filtered to pages whose data has a do_type field equal to cType.
        /// </summary>
        public string GetDocumentsXmlByType(string cType, int nDataExtracted) {
            string cResult = string.Empty;
            cResult = this._GetDocumentsXmlByType(cType, nDataExtracted);
            return cResult;
        }
        /// <summary>
        /// Page list filtered to pages whose data carries the given docId value.
        /// </summary>
        public string GetDocumentsXmlByForm(string cFormName, int nDataExtracted) {
            string cResult = string.Empty;
            cResult = this._GetDocumentsXmlByForm(cFormName, nDataExtracted);
            return cResult;
        }
        /// <summary>
        /// Single Info element that gathers the page's attributes; GetBookIdByOSId and PrintToPdf
        /// read it.
        /// </summary>
        public string GetFormInfo(string OSId) {
            string cResult = string.Empty;
            cResult = this._GetFormInfo(OSId);
            return cResult;
        }
        /// <summary>
        /// Builds the validation XML from a VFPData document and sends it; empty on empty input or
        /// a service error.
        /// </summary>
        public string ImportValidation(string OSId, string validationXml) {
            string cResult = string.Empty;
            cResult = this._ImportValidation(OSId, validationXml);
            return cResult;
        }
        /// <summary>
        /// True when a raw document listing comes back without a nonzero error code.
        /// </summary>
        public bool IsConnected() {
            bool bResult = false;
            bResult = this._IsConnected();
            return bResult;
        }
        /// <summary>
        /// Page list with the pageId and anotoId attributes removed.
        /// </summary>
        public string ListPages3(string outFormat, int dataExtracted, bool sorted, System.DateTime dateFrom, System.DateTime dateUntil) {
            string cResult = string.Empty;
            cResult = this._ListPages3(outFormat, dataExtracted, sorted, dateFrom, dateUntil);
            return cResult;
        }
        /// <summary>
        /// Raw page list reply.
        /// </summary>
        public string ListPages3XMLFull(string outFormat, int dataExtracted, bool sorted, System.DateTime dateFrom, System.DateTime dateUntil) {
            string cResult = string.Empty;
            cResult = this._ListPages3XMLFull(outFormat, dataExtracted, sorted, dateFrom, dateUntil);
            return cResult;
        }
        /// <summary>
        /// Ends the session on the forms proxy only.
        /// </summary>
        public void Logout() {
            this._Logout();
        }
        /// <summary>
        /// Logs in with the stored User and Password properties.
        /// </summary>
        public bool logUser() {
            bool bResult = false;
            bResult = this._logUser(this.User, this.Password);
            return bResult;
        }
        /// <summary>
        /// Logs in with explicit credentials; the stored properties are left unchanged.
        /// </summary>
        public bool logUserManual(string Login, string Password) {
            bool bResult = false;
            bResult = this._logUser(Login, Password);
            return bResult;
        }
        /// <summary>
        /// Converts VFPData c_prefilled rows into the variabledatas XML that the print service
        /// takes as variableData.
        /// </summary>
        public string PreparePrefilledData(string cXMLFox) {
            string cResult = string.Empty;
            cResult = this._PreparePrefilledData(cXMLFox);
            return cResult;
        }
        /// <summary>
        /// Prints through the print proxy and returns its reply tagged with a generated prefix
        /// attribute, which XMLDownloadFile later needs.
        /// </summary>
        public string printFormById(string URL, string user, string password, int formId, int numberOfCopies, string variableData) {
            string cResult = string.Empty;
            cResult = this._printFormById(URL, user, password, formId, numberOfCopies, variableData);
            return cResult;
        }
        /// <summary>
        /// Resolves the page's docId through GetFormInfo and asks the service for a PDF;
        /// XMLDownloadPdf reads the url from the result.
        /// </summary>
        public string PrintToPdf(string OSId, string cDocId, bool data) {
            string cResult = string.Empty;
            cResult = this._PrintToPdf(OSId, cDocId, data);
            return cResult;
        }
        /// <summary>
        /// Raw PrintToPdf reply; the int goes as the service's first argument and the string as its
        /// second.
        /// </summary>
        public string PrintToPdfFull(int docId, string bookId, bool data) {
            string cResult = string.Empty;
            cResult = this._PrintToPdfXMLFull(docId, bookId, data);
            return cResult;
        }
        /// <summary>
        /// Reply with the Error node removed, or empty on a service error.
        /// </summary>
        public string SetExtracted(string OSId, bool value) {
            string cResult = string.Empty;
            cResult = this._SetExtracted(OSId, value);
            return cResult;
        }
        /// <summary>
        /// Raw SetExtracted reply.
        /// </summary>
        public string SetExtractedXMLFull(string OSId, bool value) {
            string cResult = string.Empty;
            cResult = this._SetExtractedXMLFull(OSId, value);
            return cResult;
        }
        /// <summary>
        /// Polls the print storage listing for up to nSecond seconds and returns the URL of the
        /// printed file, or empty.
        /// </summary>
        public string XMLDownloadFile(string cXML, int nSecond) {
            string cResult = string.Empty;
            cResult = this._XMLDownloadFile(cXML, nSecond);
            return cResult;
        }
        /// <summary>
        /// Returns the url attribute of /result/PdfDocument from a PrintToPdf reply.
        /// </summary>
        public string XMLDownloadPdf(string cXML) {
            string cResult = string.Empty;
            cResult = this._XMLDownloadPdf(cXML);
            return cResult;
        }
        /// <summary>
        /// Shared error test used after almost every service call; see _XMLError for the rules.
        /// </summary>
        public bool XMLError(string cXML) {
            bool bResult = false;
            bResult = this._XMLError(cXML);
            return bResult;
        }
        /// <summary>
        /// Removes the /result/Error node and returns the rest of the document.
        /// </summary>
        public string XMLRemoveErrorLine(string cXML) {
            string cResult = string.Empty;
            cResult = this._XMLRemoveErrorLine(cXML);
            return cResult;
        }

        /// <summary>
        /// Appends a '/' only when the path lacks one: "abc" becomes "abc/", and "abc/" is returned
        /// as is.
        /// </summary>
        private string _CheckServerPath(string cPath) {
            if (cPath[cPath.Length - 1] != '/') {
                cPath = cPath + "/";
            }
            return cPath;
        }
        /// <summary>
        /// The reply goes through the public DeletePageXMLFull, then is returned without its Error
        /// node only when XMLError finds no nonzero code.
        /// </summary>
        private string _DeletePage(string OSId) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            cXML = DeletePageXMLFull(OSId);
            if (!XMLError(cXML)) {
                cResult = XMLRemoveErrorLine(cXML);
            }
            return cResult;

        }
        private string _DeletePageXMLFull(string OSId) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.DeletePage(OSId);
            return cResult;
        }
        /// <summary>
        /// ListDocuments("XML") has already stripped the Error and part nodes. The loop stops at
        /// the first doc whose docId equals cDocId exactly and returns its docName. An empty cDocId
        /// or no match gives an empty string.
        /// </summary>
        private string _DocumentName(string cDocId) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            cXML = this.ListDocuments("XML");
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                // Null resolver stops the parser from fetching external DTDs or entities named in
                // the reply; every XmlDocument here that loads outside text does the same.
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNodeList nodeList = oXML.SelectNodes("/result/doc");
                foreach (System.Xml.XmlNode node in nodeList) {
                    cResult = this._XMLSearchAttributeValue(node, "docId", cDocId, "docName");
                    if (cResult != string.Empty) {
                        break;
                    }
                }
            }
            return cResult;
        }
        /// <summary>
        /// Downloads into the tordenex temp folder and returns the local path, or empty if cFileUrl
        /// is empty or no file exists afterwards. Without a target name, the URL's last segment is
        /// used.
        /// </summary>
        private string _DownloadFile(string cFileUrl, string cTargetFileName) {
            // bStat just records whether the file exists after the download; every failure before
            // that point throws.
            bool bStat = false;
            string cResult = string.Empty;
            string cTargetFilePath = string.Empty;
            System.Net.WebClient oHTTPDown;
            if (cFileUrl != string.Empty){
                if (cTargetFileName == string.Empty) {
                    // Path.GetFileName keeps only the text after the last separator: "a/b/c.pdf"
                    // becomes "c.pdf".
                    cTargetFileName = Path.GetFileName(cFileUrl);
                }
                cTargetFilePath = cTempFolder + cTargetFileName;

                // Uses the directory of the final path, which also covers a target name that holds
                // subfolders.
                if (!Directory.Exists(Path.GetDirectoryName(cTargetFilePath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(cTargetFilePath));
                }

                try {
                    // Clears a file left by an earlier download. File.Delete ignores a missing
                    // file, so only a failed delete, such as one on a locked file, reaches the
                    // catch.
                    File.Delete(cTargetFilePath);
                } catch {
                    // In that case the name becomes a fresh temp-style name that keeps the
                    // original extension, so the locked file is left alone.
                    cTargetFilePath = Path.GetDirectoryName(cTargetFilePath) + Path.DirectorySeparatorChar + this._UniqueFileName(false) + Path.GetExtension(cTargetFilePath);
                }
                
                oHTTPDown = new System.Net.WebClient();
                // Throws on HTTP or write failure; the exception reaches the caller because
                // nothing here catches it.
                oHTTPDown.DownloadFile(cFileUrl, cTargetFilePath);
                bStat = File.Exists(cTargetFilePath);
                if (bStat) {
                    cResult = cTargetFilePath;
                }
            }
            return cResult;
        }
        /// <summary>
        /// Reshapes result/areas/page: each child with a vdata attribute is moved up under the
        /// element two levels above page, the rest are dropped, and the emptied areas element is
        /// removed.
        /// </summary>
        private string _ExtractDocumentAreas(int docId, string outFormat) {
            bool b = false;
            string cXML = string.Empty;
            string cXMLFull = string.Empty;
            string cResult = string.Empty;
            cXML = ExtractDocumentAreasXMLFull(docId, outFormat);
            if (!this.XMLError(cXML)) {
                // The Error node is stripped before parsing, so it does not remain beside the
                // moved areas in the output.
                cXML = XMLRemoveErrorLine(cXML);
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                // Expects the reply to contain result/areas/page; its children are the areas being
                // sorted.
                System.Xml.XmlNode oPageNode = oXML.SelectSingleNode("result/areas/page");
                System.Xml.XmlNodeList oChildNodes = oPageNode.ChildNodes;
                // ChildNodes is a live list. Both moving a child elsewhere and removing it shrink
                // the list, so Item(0) is always the next unprocessed child and the loop ends when
                // page is empty.
                while (oChildNodes.Count > 0) {
                    b = false;
                    System.Xml.XmlNode oArea = oChildNodes.Item(0);
                    System.Xml.XmlAttributeCollection attributes = oArea.Attributes;
                    // b turns true only when some attribute is named exactly "vdata"; the value
                    // itself is never read.
                    foreach (System.Xml.XmlAttribute oAttr in attributes) {
                        if (oAttr.Name == "vdata") {
                            b = true;               
                            break;
                        }
                        b = false;
                    }
                    if (b){
                        // AppendChild moves the node out of page, which is what advances the loop.
                        oPageNode.ParentNode.ParentNode.AppendChild(oArea);
                    }
                    else {
                        oPageNode.RemoveChild(oArea);
                    }
                }
                // Removes page's parent, the areas element, from its own parent, so only the
                // lifted areas remain.
                oPageNode.ParentNode.ParentNode.RemoveChild(oPageNode.ParentNode);
                cXML = oXML.InnerXml;
                cResult = cXML;
            }
            return cResult;
        }
        private string _ExtractDocumentAreasXMLFull(int docId, string outFormat) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.ExtractDocumentAreas(docId, outFormat);
            return cResult;
        }
        private string _ExtractDocumentAreasOsType(int DocId, string OutFormat) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.ExtractDocumentAreasOsType(DocId, OutFormat);
            return cResult;
        }
        private string _ExtractPageBackground(int docId, int pagePosition) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.ExtractPageBackground(docId, pagePosition);
            return cResult;
        }
        /// <summary>
        /// Flattens one page's data. It strips the Error, Version, Picture and covelusUsers nodes,
        /// swaps PageInfo's docId for the document name, lifts Data's children under result, and
        /// then pads every OSDATA to a fixed attribute layout.
        /// </summary>
        private string _ExtractPageData(string OSId, string outFormat, bool picture, string pictureFormat, bool validated, string validatedVersion, bool fileData, bool fileSrc, bool setExtracted) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            cXML = this._ExtractPageDataXMLFull(OSId, outFormat, picture, pictureFormat, validated, validatedVersion, fileData, fileSrc, setExtracted);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML;
                System.Xml.XmlNode oNodeDelete;
                System.Xml.XmlNode oNodeMove;
                string cDocId;

                cXML = this.XMLRemoveErrorLine(cXML);
                oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);

                // Each removal is guarded by a null check, so replies without Version, Picture or
                // covelusUsers pass through unchanged.
                oNodeDelete = oXML.SelectSingleNode("/result/Version");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                oNodeDelete = oXML.SelectSingleNode("/result/Picture");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                oNodeDelete = oXML.SelectSingleNode("/result/covelusUsers");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                cDocId = string.Empty;
                oNodeDelete = oXML.SelectSingleNode("/result/PageInfo");
                if (oNodeDelete != null) {
                    // Requires a docId attribute whenever PageInfo exists. The id is at once
                    // replaced by the document name through DocumentName, which makes one more
                    // ListDocuments service call.
                    cDocId = oNodeDelete.Attributes["docId"].Value.ToString();
                    cDocId = this.DocumentName(cDocId);
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }


                // Unlike the nodes above, result/Data is assumed present and is dereferenced
                // without a null check.
                oNodeDelete = oXML.SelectSingleNode("result/Data");
                System.Xml.XmlNodeList nodeList = oNodeDelete.ChildNodes;
                // Same live-list pattern as _ExtractDocumentAreas: AppendChild moves item 0 under
                // result until Data is empty, and then the empty Data is removed.
                while (nodeList.Count > 0) {
                    oNodeMove = nodeList.Item(0);
                    oNodeDelete.ParentNode.AppendChild(oNodeMove);
                }
                oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
         
                // After the move the OSDATA elements sit directly under result, which is what this
                // path selects.
                System.Xml.XmlNodeList attributeColl = oXML.SelectNodes("/result/OSDATA");
                System.Xml.XmlAttribute oAttr;
                System.Xml.XmlAttribute oNewAttr;
                foreach (System.Xml.XmlNode oOSDATA in attributeColl) {
                    // The layout is checked by position, not by name lookup. If index 2 is not
                    // confidence, confidence="1.0" is inserted after index 1; attributes a,b,c
                    // become a,b,confidence,c. This assumes at least three attributes.
                    if (oOSDATA.Attributes[2].Name != "confidence") {
                        oAttr = oOSDATA.Attributes[1];
                        oNewAttr = oXML.CreateAttribute("confidence");
                        oNewAttr.Value = "1.0";
                        oOSDATA.Attributes.InsertAfter(oNewAttr, oAttr);
                    }

                    // Same by position: if index 3 is not tag, an empty tag goes after index 2, so
                    // a,b,confidence,c becomes a,b,confidence,tag,c.
                    if (oOSDATA.Attributes[3].Name != "tag") {
                        oAttr = oOSDATA.Attributes[2];
                        oNewAttr = oXML.CreateAttribute("tag");
                        oNewAttr.Value = "";
                        oOSDATA.Attributes.InsertAfter(oNewAttr, oAttr);
                    }

                    // With fewer than six attributes, dynamicData="false" is inserted after index
                    // 4. After both inserts above, a three-attribute element goes from five to six
                    // attributes.
                    if (oOSDATA.Attributes.Count < 6) {
                        oAttr = oOSDATA.Attributes[4];
                        oNewAttr = oXML.CreateAttribute("dynamicData");
                        oNewAttr.Value = "false";
                        oOSDATA.Attributes.InsertAfter(oNewAttr, oAttr);
                    }

                    // The attribute is named docId but holds the document name found above. It is
                    // added only when PageInfo existed and the name lookup returned something.
                    if (cDocId != string.Empty) {
                        oNewAttr = oXML.CreateAttribute("docId");
                        oNewAttr.Value = cDocId;
                        oOSDATA.Attributes.Append(oNewAttr);
                    }

                }

                cXML = oXML.InnerXml;
                cResult = cXML;
            }
            return cResult;
        }
        private string _ExtractPageDataXMLFull(string OSId, string outFormat, bool picture, string pictureFormat, bool validated, string validatedVersion, bool fileData, bool fileSrc, bool setExtracted) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.ExtractPageData(OSId, outFormat, picture, pictureFormat, validated, validatedVersion, fileData, fileSrc, setExtracted);
            return cResult;
        }
        /// <summary>
        /// Same scan as _DocumentName with the roles swapped: matches docName exactly and returns
        /// docId, or empty when nothing matches.
        /// </summary>
        private string _FindDocumentId(string cDocName) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            cXML = this.ListDocuments("XML");
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNodeList nodeList = oXML.SelectNodes("/result/doc");
                foreach (System.Xml.XmlNode node in nodeList) {

                    cResult = this._XMLSearchAttributeValue(node, "docName", cDocName, "docId");
                    if (cResult != string.Empty) {
                        break;
                    }
                }
            }
            return cResult;
        }
        /// <summary>
        /// The helper is asked for docName back, so a non-empty return means the name matched. An
        /// empty cDocName always gives false because the helper rejects empty values.
        /// </summary>
        private bool _FindDocumentName(string cDocName) {
            bool bResult = false;
            string cXML = string.Empty;
            cXML = this.ListDocuments("XML");
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNodeList nodeList = oXML.SelectNodes("/result/doc");
                foreach (System.Xml.XmlNode node in nodeList) {
                    bResult = false;
                    if (this._XMLSearchAttributeValue(node, "docName", cDocName, "docName") != string.Empty) {
                        bResult = true;
                        break;
                    }
                }
            }
            return bResult;
        }
        /// <summary>
        /// A brute-force search. It lists every page, loads each page's data with ExtractPageData,
        /// and stops at the first page whose OSDATA has Name "do_numero" and Value equal to the
        /// number. With N pages this makes up to N+1 service calls, plus name lookups.
        /// </summary>
        private string _GetDocumentById(int nDoNumero) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            // The 1900 to 2999 range is passed to ListPages3 as the date window, so page dates
            // inside it are not filtered out.
            System.DateTime nDateFrom = new DateTime(1900, 1, 1);
            System.DateTime nDateUntil = new DateTime(2999, 12, 31);
            string cFormId = string.Empty;
            string cFormInfo = string.Empty;

            // The 2 is passed unchanged as the service's dataExtracted argument.
            cXML = this.ListPages3("XML", 2, false, nDateFrom, nDateUntil);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXMLList = new System.Xml.XmlDocument();
                oXMLList.XmlResolver = null;
                oXMLList.LoadXml(cXML);
                System.Xml.XmlNodeList oNodePages = oXMLList.SelectNodes("/result/page");
                System.Xml.XmlDocument oXMLData = new System.Xml.XmlDocument();
                oXMLData.XmlResolver = null;
                foreach (System.Xml.XmlNode node in oNodePages) {
                    // Pages without an OSId attribute give an empty id and are skipped.
                    cFormId = this._XMLSearchAttribute(node, "OSId");
                    if (cFormId != string.Empty) {
                        cFormInfo = this.ExtractPageData(cFormId, "XML", false, "", false, "", false, false, false);
                        if (!this.XMLError(cFormInfo)) {
                            // One XmlDocument is reused for every page; each LoadXml replaces its
                            // previous content.
                            oXMLData.LoadXml(cFormInfo);
                            System.Xml.XmlNodeList oNodeListData = oXMLData.SelectNodes("/result/OSDATA");
                            foreach (System.Xml.XmlNode oOsData in oNodeListData) {
                                // The helper returns Name only when Value equals the number as
                                // text, for example 42 compared with "42". Checking that the Name
                                // is "do_numero" keeps other fields with the same value from
                                // matching.
                                if (this._XMLSearchAttributeValue(oOsData, "Value", nDoNumero.ToString(), "Name") == "do_numero") {
                                    cResult = cFormId;
                                    break;
                                }
                            }
                            // Breaks out of the page loop too once an OSId is found, so the first
                            // matching page wins.
                            if (cResult != string.Empty) {
                                break;
                            }
                        }
                    }
                }
            }
            return cResult;
        }
        private string _GetDocumentIdByOSId(string cOSId) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            System.DateTime nDateFrom = new DateTime(1900, 1, 1);
            System.DateTime nDateUntil = new DateTime(2999, 12, 31);

            cXML = this.ListPages3("XML", 2, false, nDateFrom, nDateUntil);
            if (!this.XMLError(cXML)) {
                // ListPages3 has already stripped Error; stripping again leaves the document
                // unchanged.
                cXML = XMLRemoveErrorLine(cXML);
                System.Xml.XmlDocument oXMLList = new System.Xml.XmlDocument();
                oXMLList.XmlResolver = null;
                oXMLList.LoadXml(cXML);
                System.Xml.XmlNodeList oNodePages = oXMLList.SelectNodes("/result/page");
                foreach (System.Xml.XmlNode node in oNodePages) {
                    // Returns the bookNumber of the first page whose OSId equals cOSId exactly;
                    // empty when none match.
                    cResult = this._XMLSearchAttributeValue(node, "OSId", cOSId, "bookNumber");
                    if (cResult != string.Empty) {
                        break;
                    }
                }
            }
            return cResult;
        }
        /// <summary>
        /// Filters the full page list in place and returns it as XML. Pages whose data lacks a
        /// matching OSDATA are removed. Pages without an OSId, or whose data lookup reports an
        /// error, are left in.
        /// </summary>
        private string _GetDocumentsXmlByForm(string cFormName, int nDataExtracted) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            System.DateTime nDateFrom = new DateTime(1900, 1, 1);
            System.DateTime nDateUntil = new DateTime(2999, 12, 31);
            string cFormId = string.Empty;
            bool bFound = false;
            string cFormInfo = string.Empty;
            string cResultXML = string.Empty;

            cXML = this.ListPages3("XML", nDataExtracted, false, nDateFrom, nDateUntil);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXMLList = new System.Xml.XmlDocument();
                oXMLList.XmlResolver = null;
                oXMLList.LoadXml(cXML);
                System.Xml.XmlNodeList oNodePages = oXMLList.SelectNodes("/result/page");
                System.Xml.XmlDocument oXMLData = new System.Xml.XmlDocument();
                oXMLData.XmlResolver = null;

                foreach (System.Xml.XmlNode node in oNodePages) {
                    cFormId = this._XMLSearchAttribute(node, "OSId");
                    if (cFormId != string.Empty) {
                        cFormInfo = this.ExtractPageData(cFormId, "XML", false, "", false, "", false, false, false);
                        if (!this.XMLError(cFormInfo)) {
                            oXMLData.LoadXml(cFormInfo);
                            System.Xml.XmlNodeList oNodeListData = oXMLData.SelectNodes("/result/OSDATA");
                            bFound = false;
                            foreach (System.Xml.XmlNode oOsData in oNodeListData) {
                                // ExtractPageData appends a docId attribute holding the document
                                // name to each OSDATA, so cFormName is compared with that value.
                                if (this._XMLSearchAttributeValue(oOsData, "docId", cFormName, "docId") != string.Empty) {
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound) {
                                node.ParentNode.RemoveChild(node);
                            }
                        }
                    }
                }
                // Selects again so only the surviving pages are counted. When none remain the
                // result is empty, not an empty result element.
                if (oXMLList.SelectNodes("/result/page").Count > 0) { 
                    cResult = oXMLList.OuterXml;
                }
            }
            return cResult;
        }
        /// <summary>
        /// Same in-place filter as _GetDocumentsXmlByForm, except a page is kept when any OSDATA
        /// has Name "do_type" and Value exactly equal to cType.
        /// </summary>
        private string _GetDocumentsXmlByType(string cType, int nDataExtracted) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            System.DateTime nDateFrom = new DateTime(1900, 1, 1);
            System.DateTime nDateUntil = new DateTime(2999, 12, 31);
            string cFormId = string.Empty;
            bool bFound = false;
            string cFormInfo = string.Empty;
            string cResultXML = string.Empty;

            cXML = this.ListPages3("XML", nDataExtracted, false, nDateFrom, nDateUntil);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXMLList = new System.Xml.XmlDocument();
                oXMLList.XmlResolver = null;
                oXMLList.LoadXml(cXML);
                System.Xml.XmlNodeList oNodePages = oXMLList.SelectNodes("/result/page");
                System.Xml.XmlDocument oXMLData = new System.Xml.XmlDocument();
                oXMLData.XmlResolver = null;

                foreach (System.Xml.XmlNode node in oNodePages) {
                    cFormId = this._XMLSearchAttribute(node, "OSId");
                    if (cFormId != string.Empty) {
                        cFormInfo = this.ExtractPageData(cFormId, "XML", false, "", false, "", false, false, false);
                        if (!this.XMLError(cFormInfo)) {
                            oXMLData.LoadXml(cFormInfo);
                            System.Xml.XmlNodeList oNodeListData = oXMLData.SelectNodes("/result/OSDATA");
                            bFound = false;
                            foreach (System.Xml.XmlNode oOsData in oNodeListData) {
                                if (this._XMLSearchAttributeValue(oOsData, "Value", cType, "Name") == "do_type") {
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound) {
                                node.ParentNode.RemoveChild(node);
                            }
                        }
                    }
                }
                if (oXMLList.SelectNodes("/result/page").Count > 0) {
                    cResult = oXMLList.OuterXml;
                }
            }
            return cResult;
        }
        /// <summary>
        /// Reads the Info element that GetFormInfo builds. Its osid is set from cOSId, so the match
        /// normally succeeds and returns the docId copied from the page attributes, or empty if no
        /// docId was copied.
        /// </summary>
        private string _GetBookIdByOSId(string cOSId) {
            string cResult = string.Empty;
            string cXML = string.Empty;

            cXML = this.GetFormInfo(cOSId);
            if (!this.XMLError(cXML)) {
                cXML = XMLRemoveErrorLine(cXML);
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNodeList nodeList = oXML.SelectNodes("/result/Info");
                foreach (System.Xml.XmlNode node in nodeList) {
                    cResult = this._XMLSearchAttributeValue(node, "osid", cOSId, "docId");
                    if (cResult != string.Empty) {
                        break;
                    }
                }
            }
            return cResult;
        }
        /// <summary>
        /// Turns a raw page data reply into one result/Info element. Info gets osid first, then the
        /// attributes of every other child of result in document order. The children are then
        /// removed, and an empty User is inserted when needed.
        /// </summary>
        private string _GetFormInfo(string OSId) {
            string cResult = string.Empty;
            string cXML = string.Empty;

            cXML = this.ExtractPageDataXMLFull(OSId, "XML", false, "", false, "", false, false, false);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML;
                System.Xml.XmlNode oNodeDelete;
                System.Xml.XmlNode oNodeInfo;

                cXML = this.XMLRemoveErrorLine(cXML);
                oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);

                //Tolgo i tag non necessari
                oNodeDelete = oXML.SelectSingleNode("/result/covelusUsers");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                // Info is appended as the last child, so the copy loop below visits all the
                // original children before it.
                oNodeInfo = oXML.CreateNode(XmlNodeType.Element, "Info", null);
                oXML.DocumentElement.AppendChild(oNodeInfo);

                System.Xml.XmlAttribute oNewAttr = oXML.CreateAttribute("osid");
                oNewAttr.Value = OSId;
                oNodeInfo.Attributes.Append(oNewAttr);

                oNodeDelete = oXML.SelectSingleNode("/result");
                // Copies by name and value into new attributes. Appending an attribute whose name
                // Info already has replaces the earlier one, so the later child's value is kept.
                foreach (System.Xml.XmlNode node in oNodeDelete.ChildNodes) {
                    if (node.Name != "Info") {
                        System.Xml.XmlAttributeCollection oAttrColl = node.Attributes;
                        foreach (System.Xml.XmlAttribute oAttr in oAttrColl) {
                            oNewAttr = oXML.CreateAttribute(oAttr.Name);
                            oNewAttr.Value = oAttr.Value;
                            oNodeInfo.Attributes.Append(oNewAttr);
                        }
                    }
                }

                oNodeDelete = oXML.SelectSingleNode("/result/Version");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                oNodeDelete = oXML.SelectSingleNode("/result/Picture");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                oNodeDelete = oXML.SelectSingleNode("/result/covelusUsers");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                oNodeDelete = oXML.SelectSingleNode("/result/PageInfo");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                // Data is removed after its attributes were copied, so the OSDATA field values
                // never appear in this output.
                oNodeDelete = oXML.SelectSingleNode("/result/Data");
                if (oNodeDelete != null) {
                    oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
                }

                // Inserts an empty User right after the first attribute, normally osid, when Info
                // has fewer than nine attributes and index 1 is not already User: osid,a,b becomes
                // osid,User,a,b. This assumes at least two attributes.
                oNodeInfo = oXML.SelectSingleNode("result/Info");
                if (oNodeInfo.Attributes.Count < 9) {
                    if (oNodeInfo.Attributes[1].Name != "User") {
                        oNewAttr = oXML.CreateAttribute("User");
                        oNodeInfo.Attributes.InsertAfter(oNewAttr, oNodeInfo.Attributes[0]);
                    }
                }

                cXML = oXML.InnerXml;
                cResult = cXML;
            }
            return cResult;
        }
        /// <summary>
        /// Removes every part child under each doc, so callers such as _DocumentName see only the
        /// doc elements and their attributes.
        /// </summary>
        private string _ListDocuments(string outFormat) {
            string cResult = string.Empty;
            string cXML = string.Empty;

            cXML = this._ListDocumentsXMLFull(outFormat);
            if (!this.XMLError(cXML)) {
                cXML = this.XMLRemoveErrorLine(cXML);
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNodeList nodeList = oXML.SelectNodes("/result/doc/part");
                foreach (System.Xml.XmlNode node in nodeList) {
                    node.ParentNode.RemoveChild(node);
                }
                // InnerXml of a document is the whole document, including any declaration.
                cResult = oXML.InnerXml;
            }
            return cResult;
        }
        private string _ListDocumentsXMLFull(string outFormat) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.ListDocuments(outFormat);
            return cResult;
        }
        /// <summary>
        /// Builds Data/OSDATA(name,value) from each VFPData/c_doc_datas row, reading children 0, 1
        /// and 7 by position. Rows with fewer than eight child nodes throw.
        /// </summary>
        private string _ImportValidation(string OSId, string validationXml) {
            string cResult = string.Empty;
            string cXML = string.Empty;

            if (validationXml != string.Empty) {
                System.Xml.XmlDocument oXMLFox = new System.Xml.XmlDocument();
                oXMLFox.XmlResolver = null;
                oXMLFox.LoadXml(validationXml);
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration xmldecl;
                xmldecl = oXML.CreateXmlDeclaration("1.0", "ISO-8859-1", "yes");
                oXML.AppendChild(xmldecl);
                System.Xml.XmlNode oNodeData = oXML.CreateElement("Data");
                oXML.AppendChild(oNodeData);
                // Attribute serialization writes the inner double quotes as &quot;, which is why
                // the start tag is rewritten by string replacement further down.
                System.Xml.XmlAttribute oNewAttr = oXML.CreateAttribute("header");
                oNewAttr.Value = "'version=\"1.0\" encoding=\"ISO-8859-1\" standalone=\"yes\"'";
                oNodeData.Attributes.Append(oNewAttr);
                System.Xml.XmlNodeList nodeList = oXMLFox.SelectNodes("/VFPData/c_doc_datas");
                string cName = string.Empty;
                string cValue = string.Empty;
                string cValidValue = string.Empty;
                foreach (System.Xml.XmlNode node in nodeList) {
                    cName = node.ChildNodes[0].InnerText;
                    cValue = node.ChildNodes[1].InnerText;
                    cValidValue = node.ChildNodes[7].InnerText;
                    // The validated value wins only when it is non-empty and differs from the
                    // trimmed value. Value " 12 " with valid "12" keeps " 12 " unchanged; value
                    // "12" with valid "13" becomes "13".
                    if ((cValue.Trim() != cValidValue) && (cValidValue != string.Empty)) {
                        cValue = cValidValue;
                    }


                    System.Xml.XmlNode oNode = oXML.CreateNode(XmlNodeType.Element, "OSDATA", null);
                    oNodeData.AppendChild(oNode);

                    oNewAttr = oXML.CreateAttribute("name");
                    oNewAttr.Value = cName;
                    oNode.Attributes.Append(oNewAttr);

                    oNewAttr = oXML.CreateAttribute("value");
                    oNewAttr.Value = cValue;
                    oNode.Attributes.Append(oNewAttr);

                }
                cXML = oXML.OuterXml;
                // Finds the serialized start tag, from "<Data header=" through the escaped ending
                // yes&quot;'">, and replaces it with literal text that keeps raw double quotes
                // inside single quotes, a form XmlDocument does not write.
                int nStart = cXML.LastIndexOf("<Data header=");
                int nEnd = cXML.LastIndexOf("yes&quot;'\">")+"yes&quot;'\">".Length;
                string cPatternToReplace = "<Data header='version=\"1.0\" encoding=\"ISO-8859-1\" standalone=\"yes\"'>";
                string cOldData = cXML.Substring(nStart, nEnd - nStart);
                cXML = cXML.Replace(cOldData, cPatternToReplace);
                // Puts CRLF between every pair of adjacent tags, so each element starts on its own
                // line in the text sent to the service.
                cXML = cXML.Replace("><", ">\r\n<");
                string cXMLResult = this._ImportValidationXMLFull(OSId, cXML);
                // A reply is returned with its Error node still in place when the code is zero or
                // missing; a nonzero code gives empty.
                if (!this.XMLError(cXMLResult)) {
                    cResult = cXMLResult;
                }
            }
            return cResult;
        }
        /// <summary>
        /// Public despite the underscore: a direct pass-through to ImportValidation with no
        /// conversion or error check.
        /// </summary>
        public string _ImportValidationXMLFull(string OSId, string validationXml) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.ImportValidation(OSId, validationXml);
            return cResult;
        }
        /// <summary>
        /// An empty reply or a nonzero error code means not connected. Exceptions from the proxy,
        /// such as a timeout, are not caught and reach the caller.
        /// </summary>
        private bool _IsConnected() {
            bool bResult = false;
            string cXML = string.Empty;
            cXML = this.ListDocumentsXMLFull("XML");
            if (!this.XMLError(cXML)) {
                bResult = true;
            }
            return bResult;
        }
        private string _ListPages3(string outFormat, int dataExtracted, bool sorted, System.DateTime dateFrom, System.DateTime dateUntil) {
            string cResult = string.Empty;
            string cXML = string.Empty;

            cXML = this._ListPages3XMLFull(outFormat, dataExtracted, sorted, dateFrom, dateUntil);
            if (!this.XMLError(cXML)) {
                cXML = this.XMLRemoveErrorLine(cXML);
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNodeList nodeList = oXML.SelectNodes("/result/page");
                foreach (System.Xml.XmlNode node in nodeList) {
                    // RemoveNamedItem returns null when the attribute is absent, so pages that
                    // lack either attribute are left as they are.
                    node.Attributes.RemoveNamedItem("pageId");
                    node.Attributes.RemoveNamedItem("anotoId");
                }
                cResult = oXML.InnerXml;
            }
            return cResult;
        }
        private string _ListPages3XMLFull(string outFormat, int dataExtracted, bool sorted, DateTime dateFrom, DateTime dateUntil) {
            string cResult = string.Empty;
            System.DateTime nDateFrom = dateFrom;
            System.DateTime nDateUntil = dateUntil;
            // The dates are copied into locals and passed unchanged to the proxy.
            cResult = this.oVALBERA.ListPages3(outFormat, dataExtracted, sorted, nDateFrom, nDateUntil);
            return cResult;
        }
        private void _Logout() {
            this.oVALBERA.Logout();
        }
        private bool _logUser(string Login, string Password) {
            bool bResult = false;
            // Returns the service's own boolean.
            bResult = this.oVALBERA.LogUser(Login, Password);
            return bResult;
        }
        private string _PreparePrefilledData(string cXMLFox) {
            string cResult = string.Empty;

            if (cXMLFox != string.Empty) {
                System.Xml.XmlDocument oXMLFox = new System.Xml.XmlDocument();
                oXMLFox.XmlResolver = null;
                oXMLFox.LoadXml(cXMLFox);
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                System.Xml.XmlDeclaration xmldecl;
                xmldecl = oXML.CreateXmlDeclaration("1.0", "ISO-8859-1", "no");
                oXML.AppendChild(xmldecl);
                System.Xml.XmlNode oNodeVarData = oXML.CreateNode(XmlNodeType.Element, "variabledatas", null);
                oXML.AppendChild(oNodeVarData);
                System.Xml.XmlNodeList nodeList = oXMLFox.SelectNodes("/VFPData/c_prefilled");
                string cName = string.Empty;
                string cValue = string.Empty;
                foreach (System.Xml.XmlNode node in nodeList) {
                    cName = node.ChildNodes[1].InnerText;
                    cValue = node.ChildNodes[2].InnerText;
                    System.Xml.XmlNode oNodeName = oXML.CreateNode(XmlNodeType.Element, "variabledataname", null);
                    System.Xml.XmlAttribute oAttr = oXML.CreateAttribute("name");
                    oAttr.Value = cName;
                    oNodeName.Attributes.Append(oAttr);
                    // ChildNodes[1] is variabledatas, because index 0 is the XML declaration
                    // appended first.
                    oXML.ChildNodes[1].AppendChild(oNodeName);
                    System.Xml.XmlNode oNodeValue = oXML.CreateNode(XmlNodeType.Element, "variabledatavalue", null);
                    oAttr = oXML.CreateAttribute("copynumber");
                    oAttr.Value = "1";
                    oNodeValue.Attributes.Append(oAttr);
                    oAttr = oXML.CreateAttribute("value");
                    oAttr.Value = cValue;
                    oNodeValue.Attributes.Append(oAttr);
                    oNodeName.AppendChild(oNodeValue);
                }
                cResult = oXML.OuterXml;
            }
            return cResult;
        }
        /// <summary>
        /// Tags each print job with a prefix of formId padded to four digits, "_", then local time
        /// as year, month, day, hour, minute, second and milliseconds. formId 7 gives "0007_"
        /// followed by 17 digits.
        /// </summary>
        private string _printFormById(string URL, string user, string password, int formId, int numberOfCopies, string variableData) {
            DateTime oDateTime = new DateTime(); 
            string cResult = string.Empty;
            string cXML = string.Empty;
            string cResultReturn = string.Empty;
            string cPrefix = string.Empty;
            
            oDateTime = System.DateTime.Now;
            string cYear        = oDateTime.Year.ToString();
            string cMonth       = oDateTime.Month.ToString("D2");
            string cDay         = oDateTime.Day.ToString("D2");
            string cHour        = oDateTime.Hour.ToString("D2");
            string cMinute      = oDateTime.Minute.ToString("D2");
            string cSecond      = oDateTime.Second.ToString("D2");
            string cMilliSecond = oDateTime.Millisecond.ToString("D3");



            cPrefix = formId.ToString("D4") + "_" +
                cYear + cMonth + cDay + cHour + cMinute + cSecond + cMilliSecond;
            // The prefix goes to the print service, and _XMLDownloadFile later looks for file
            // names that start with it.
            cXML = this.oVALBERAPrint.printFormById(URL, user, password, formId, numberOfCopies, variableData, cPrefix);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                // Stores the prefix on the reply's root element, so the reply alone is enough to
                // find the printed file later.
                oXML.DocumentElement.SetAttribute("prefix", cPrefix);
                cXML = oXML.InnerXml;
                cResultReturn = cXML;
            }
            return cResultReturn;
        }
        /// <summary>
        /// Uses GetFormInfo's Info docId as the integer first argument of PrintToPdf. A missing or
        /// non-numeric docId makes the attribute read or Convert.ToInt32 throw.
        /// </summary>
        private string _PrintToPdf(string OSId, string cDocId, bool data) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            
            cXML = this.GetFormInfo(OSId);
            if (!this.XMLError(cXML)) {
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);
                System.Xml.XmlNode oNode = oXML.SelectSingleNode("/result/Info");
                string cBookNumber = oNode.Attributes["docId"].Value;
                int nBookId = System.Convert.ToInt32(cBookNumber);
                cXML = _PrintToPdfXMLFull(nBookId, cDocId, data);
                if (!this.XMLError(cXML)) {
                    // Returns the reply without its Error node; XMLDownloadPdf strips it again,
                    // which changes nothing.
                    cXML = this.XMLRemoveErrorLine(cXML);
                    cResult = cXML;
                }
            }
            return cResult;
        }
        private string _PrintToPdfXMLFull(int docId, string bookId, bool data) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.PrintToPdf(docId, bookId, data);
            return cResult;
        }
        private string _SetExtracted(string OSId, bool value) {
            string cResult = string.Empty;
            string cXML = string.Empty;
            // Calls the proxy directly rather than through _SetExtractedXMLFull; the reply is the
            // same.
            cXML = this.oVALBERA.SetExtracted(OSId, value);
            if (!this.XMLError(cXML)) {
                cResult = this.XMLRemoveErrorLine(cXML);
            }
            return cResult;
        }
        private string _SetExtractedXMLFull(string OSId, bool value) {
            string cResult = string.Empty;
            cResult = this.oVALBERA.SetExtracted(OSId, value);
            return cResult;
        }
        private string _UniqueFileName(bool bTempExtension) {
            string cResult = string.Empty;
            // Path.GetTempFileName creates an empty file in the system temp folder and returns its
            // path. Only the name is used here: with the ".tmp" extension when bTempExtension is
            // true, and without it otherwise.
            cResult = System.IO.Path.GetTempFileName();
            cResult = (bTempExtension) ? System.IO.Path.GetFileName(cResult) : System.IO.Path.GetFileNameWithoutExtension(cResult);
            return cResult;
        }
        /// <summary>
        /// Expects the reply of printFormById. It reads the prefix, then repeatedly fetches the
        /// HTML listing at storage URL + User + "print" until a link to a matching .ps file
        /// appears. It returns empty when nSecond seconds pass or when cXML reports an error.
        /// </summary>
        private string _XMLDownloadFile(string cXML, int nSecond) {
            string cResult = string.Empty;   
            string cFileName = string.Empty;
            string cFilePath = string.Empty;
            string cWebPage = string.Empty;
            string cUriToRead = string.Empty;
            string cRegExitirp = string.Empty;  // regular expression to find file name
            string cHtml = string.Empty;
            Uri srvUri;
            DateTime nEndTime, nTime;
            bool bStat = false;


            System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
            oXML.XmlResolver = null;
            if (!this.XMLError(cXML)) {
                oXML.LoadXml(cXML);
                cFileName = oXML.DocumentElement.GetAttribute("prefix");
                cWebPage = (this.User + "print");
                srvUri = new Uri(this.VALBERAPrintStorageURL + cWebPage);
                // Deadline is the current local time plus nSecond seconds.
                nEndTime = System.DateTime.Now.AddSeconds(System.Convert.ToDouble(nSecond));

                while (true) {
                    nTime = System.DateTime.Now;
                    // Checked only before each request, and there is no pause between polls, so
                    // requests follow each other back to back. A request that is already running
                    // can finish after the deadline.
                    if (nTime > nEndTime) {
                        return "";
                    }
                    HttpWebRequest webRequest = (HttpWebRequest)System.Net.WebRequest.Create(srvUri);
                    // GetResponse throws on HTTP error statuses; the exception ends the polling
                    // and reaches the caller.
                    HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                    StreamReader oSR = new StreamReader(webResponse.GetResponseStream());
                    cHtml = oSR.ReadToEnd();
                    oSR.Close();
                    webResponse.Close();
                    // Matches a link such as <A HREF="/abcprint/PREFIX_1.ps"> for User "abc" and
                    // captures PREFIX_1.ps. The folder and prefix go into the pattern unescaped,
                    // the match is case-sensitive, and the "." before ps matches any character.
                    cRegExitirp = (@"<A HREF=""/" + cWebPage + @"/(" + cFileName + @"[0-9/_]+.ps)"">");
                    System.Text.RegularExpressions.Regex oRegex = new System.Text.RegularExpressions.Regex(cRegExitirp);
                    if (oRegex.IsMatch(cHtml)) {
                        System.Text.RegularExpressions.Match oMatch = oRegex.Match(cHtml);
                        cFilePath = oMatch.Groups[1].Value;
                        break;
                    }
                }
                // The result joins the storage URL, the folder and the captured relative path. It
                // relies on VALBERAPrintStorageURL ending in '/', which its setter guarantees.
                cResult = this.VALBERAPrintStorageURL + cWebPage + "/" + cFilePath;
            }
            return cResult;
        }
        /// <summary>
        /// Returns empty on an error reply, and also when PdfDocument or its url attribute is
        /// missing, because the helper is null-tolerant.
        /// </summary>
        private string _XMLDownloadPdf(string cXML) {
            string cResult = string.Empty;
            System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
            oXML.XmlResolver = null;

            if (!this.XMLError(cXML)) {
                cXML = this.XMLRemoveErrorLine(cXML);
                oXML.LoadXml(cXML);
                System.Xml.XmlNode oNode = oXML.SelectSingleNode("/result/PdfDocument");
                cResult = this._XMLSearchAttribute(oNode, "url");
            }
            return cResult;
        }
        /// <summary>
        /// An empty reply counts as an error. Otherwise an error is reported only when
        /// /result/Error has a Code or code attribute with a nonzero integer value. An Error node
        /// with no code, or with code 0, passes.
        /// </summary>
        private bool _XMLError(string cXML) {
            bool bResult = false;
            bool bCodeExists = false;

            if (cXML != string.Empty) {
                System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
                oXML.XmlResolver = null;
                oXML.LoadXml(cXML);

                System.Xml.XmlNode oErrorNode = oXML.SelectSingleNode("/result/Error");
                if (oErrorNode != null) {
                    string cCode = string.Empty;
                    // "Code" is checked first, so when both spellings are present "code" is
                    // ignored.
                    if (oErrorNode.Attributes["Code"] != null) {
                        bCodeExists = true;
                        cCode = oErrorNode.Attributes["Code"].Value;
                    }
                    else {
                        if (oErrorNode.Attributes["code"] != null) {
                            bCodeExists = true;
                            cCode = oErrorNode.Attributes["code"].Value;
                        }
                    }

                    // A non-numeric code makes Convert.ToInt32 throw FormatException, and
                    // malformed XML has already thrown in LoadXml.
                    if (bCodeExists && System.Convert.ToInt32(cCode) != 0) {
                        bResult = true;
                    }
                }
            }
            else {
                bResult = true;
            }
            return bResult;
        }
        private string _XMLRemoveErrorLine(string cXML) {
            System.Xml.XmlDocument oXML = new System.Xml.XmlDocument();
            oXML.XmlResolver = null;
            oXML.LoadXml(cXML);
            // Removes only the first /result/Error; the reply is otherwise returned as parsed,
            // with its declaration kept.
            System.Xml.XmlNode oNodeDelete = oXML.SelectSingleNode("/result/Error");
            if (oNodeDelete != null) {
                oNodeDelete.ParentNode.RemoveChild(oNodeDelete);
            }
            cXML = oXML.InnerXml;
            return cXML;
        }
        /// <summary>
        /// Returns the attribute's value, or empty for a null node, an empty name or a missing
        /// attribute. An attribute that is present but empty cannot be told apart from a missing
        /// one.
        /// </summary>
        private string _XMLSearchAttribute(System.Xml.XmlNode oNode, string cAttributeName) {
            string cResult = string.Empty;

            if ((oNode != null) && (cAttributeName != string.Empty)) {
                if (oNode.Attributes[cAttributeName] != null) {
                    cResult = oNode.Attributes[cAttributeName].Value.ToString();
                }
            }
            return cResult;
        }
        /// <summary>
        /// Lookup by attribute value: with node docId="5" docName="Inv",
        /// (node,"docId","5","docName") gives "Inv", while "6" gives empty. The comparison is exact
        /// and case-sensitive. Any empty argument or missing attribute gives empty, so callers that
        /// stop on a non-empty result keep searching past matches whose return value is empty.
        /// </summary>
        private string _XMLSearchAttributeValue(System.Xml.XmlNode oNode, string cAttributeNameSource, string cAttributeNameValue, string cAttributeNameReturn) {
            string cResult = string.Empty;

            if ((oNode != null) && (cAttributeNameSource != string.Empty) && (cAttributeNameValue != string.Empty) && (cAttributeNameReturn != string.Empty)) {
                if ((oNode.Attributes[cAttributeNameSource] != null) && (oNode.Attributes[cAttributeNameReturn] != null)) {
                    if (oNode.Attributes[cAttributeNameSource].Value.ToString() == cAttributeNameValue) {
                        cResult = oNode.Attributes[cAttributeNameReturn].Value.ToString();
                    }
                }
            }
            return cResult;
        }

    }
}
