/*
 * Validates an EBICS XML message against the XSD schema chosen by its root element name and
 * Version attribute, and reports the outcome. The constructor stores the message in a static field
 * shared by all instances. AnalyseMessage parses it, finds the root element and hands it to
 * XmlValidateEbicsMessage, which loads schema files from an xsd folder beside the executable and
 * validates; ValidationEventHandler files each error or warning as a numbered row in a
 * DataSetTestXml1 and counts it in static counters. GetDetailedState, GetXmlValidationMessage and
 * DisplayDebugResult read that state, so AnalyseMessage must run before them. Those four methods
 * first check the readonly activity flag, which the constructor sets to false, so each of them
 * returns early with its default result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using ZalviRia.Ebics;
using ZalviRia.ServiceContracts;

namespace ZalviRia
{
	/// <summary>
	/// Description of XEbicsTestManager.
	/// </summary>
	public class XEbicsTestManager : IXEbicsTestManager
	{
		#region private fields
		
		/// <summary>
		/// Static, so every instance reads the message passed to the most recently constructed
		/// instance.
		/// </summary>
		private static string origEbicsMessage;

		private ZalviRia.Ebics.DataSetTestXml1 dataSetTestXml1;
		
		/// <summary>
		/// Static results of the last analysis, shared across instances; rootNodeName stays empty
		/// until a root element has been found.
		/// </summary>
		private static string rootNodeName = string.Empty;
		private static string ebicsVersion = string.Empty;
		
		private static string xsdPartialPath = string.Empty;
		private static string xsdSourceFile = string.Empty;
		private static string xsdDSigCoreSchemaFile = string.Empty;
		
		/// <summary>
		/// Counts of rows filed by ValidationEventHandler; they also bound the valid indexes for
		/// GetXmlValidationMessage.
		/// </summary>
		private static int xmlValidationErrors = 0;
		private static int xmlValidationWarnings = 0;
		
		/// <summary>
		/// Readonly and only assigned in the constructor, so it keeps the value false for the
		/// instance's lifetime.
		/// </summary>
		private readonly bool isClassTestEbicsMessage1Active;
		private bool analyseValid;
		private bool noError;
		private bool noWarning;
		private Exception lastException;
		
		#endregion private fields
		
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="ebicsMessage"></param>
		public XEbicsTestManager(string ebicsMessage)
		{
			isClassTestEbicsMessage1Active = false;
			origEbicsMessage = ebicsMessage;
		}
		
		#region public methods
		
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsClassTestEbicsMessage1Active()
		{
			return isClassTestEbicsMessage1Active;
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="throwExceptionIfError"></param>
		/// <returns></returns>
		public string GetRootElementName(bool throwExceptionIfError)
		{
			// Empty means AnalyseMessage has not reached the root element, either because it was
			// not called or because parsing failed first.
			if (throwExceptionIfError && string.IsNullOrEmpty(rootNodeName))
			{
				throw new Exception("Root element is not found/known.");
			}
			return rootNodeName;
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="boolAnalyseValid"></param>
		/// <param name="withError"></param>
		/// <param name="withWarning"></param>
		/// <param name="lastException"></param>
		/// <param name="validationListErrorsCount"></param>
		/// <param name="validationListWarningsCount"></param>
		public void GetDetailedState(out bool boolAnalyseValid,
		                             out bool withError,
		                             out bool withWarning,
		                             out Exception lastException,
		                             out uint validationListErrorsCount,
		                             out uint validationListWarningsCount)
		{
			// With the flag off, all outputs are neutral defaults rather than the stored state.
			if(!isClassTestEbicsMessage1Active)
			{
				boolAnalyseValid = false;
				withError = false;
				withWarning = false;
				lastException = null;
				validationListErrorsCount = 0;
				validationListWarningsCount = 0;
				return;
			}
			
			boolAnalyseValid = analyseValid;
			// An error is reported when no analysis has run or when noError is not set; noError is
			// only set true at the end of a fully successful AnalyseMessage.
			withError = !analyseValid || !noError;
			withWarning = !analyseValid || !noWarning;
			// The exception is withheld until an analysis has started.
			lastException = analyseValid ? this.lastException : null;
			validationListErrorsCount = Convert.ToUInt32(xmlValidationErrors);
			validationListWarningsCount = Convert.ToUInt32(xmlValidationWarnings);
		}
		
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="getError"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public string GetXmlValidationMessage(bool getError, int index)
		{
			if(!isClassTestEbicsMessage1Active) return string.Empty;
			
			// analyseValid is set at the start of AnalyseMessage, so this guard only checks that
			// an analysis began, not that it succeeded.
			if (!analyseValid)
			{
				throw new Exception("Invalid call of GetXmlValidationMessage() without having calles AnalyseMessage().");
			}
			// Row IDs run from 0 to count minus 1. For example, with 3 errors the IDs are 0, 1 and
			// 2, and index 3 throws.
			if ( (getError && index >= xmlValidationErrors) ||
			    (!getError && index >= xmlValidationWarnings) )
			{
				throw new ArgumentException("Index out of range.", "index");
			}
			
			if (dataSetTestXml1 == null)
			{
				throw new Exception("No memory database found.");
			}
			
			string[] messages = null;
			
			if (getError)
			{
				if (dataSetTestXml1.TableValidationErrors.Count == 0)
				{
					throw new Exception("No data found.");
				}

				// Picks the single error row whose ID equals the index; ValidationEventHandler
				// gives each row a unique sequential ID.
				messages = (from TableValidationErrors e in dataSetTestXml1.TableValidationErrors
				            where e.ID == index
				            select e.Message).ToArray<string>();
			}
			else
			{
				if (dataSetTestXml1.TableValidationWarnings.Count == 0)
				{
					throw new Exception("No data found.");
				}

				messages = (from TableValidationWarnings w in dataSetTestXml1.TableValidationWarnings
				            where w.ID == index
				            select w.Message).ToArray<string>();
			}

			// Zero rows or duplicate IDs for one index are both treated as a corrupt table.
			if (messages.Length != 1)
			{
				throw new Exception(string.Format("Unexpected query result. Expected records: 1 instead of {0} recoord(s).", messages.Length));
			}

			return messages[0];
		}
		
		
		/// <summary>
		/// Checks if the Xml is valid
		/// </summary>
		/// <returns></returns>
		public bool AnalyseMessage(string ebicsNamespace)
		{
			if (!isClassTestEbicsMessage1Active) return true;

			// Set before parsing, so it stays true even when the analysis below returns false.
			analyseValid = true;
			
			XmlDocument ebicsDoc = new XmlDocument();
			// With no resolver, loading cannot fetch external entities or DTDs referenced by the
			// message.
			ebicsDoc.XmlResolver = null;

			try
			{
				ebicsDoc.LoadXml(origEbicsMessage);
			}
			catch (Exception ex)
			{
				// Each failure path stores the exception and returns false, so callers read the
				// reason from GetDetailedState.
				lastException = ex;
				return false;
			}
			
			// determine the root node name
			XmlNode rootNode = null;
			try
			{
				// The message must start with an XML declaration; a document whose first node is
				// the root element is rejected.
				if (ebicsDoc.FirstChild == null)
				{
					throw new Exception("Xml without FirstChild (XmlDeclaration).");
				}
				if (ebicsDoc.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
				{
					throw new Exception("Xml FirstChild is not XmlDeclaration.");
				}
				if (ebicsDoc.FirstChild.NextSibling == null)
				{
					throw new Exception("Xml without FirstSibling of XmlDeclaration.");
				}
				rootNode = ebicsDoc.FirstChild.NextSibling;
				// Skips comments, whitespace and processing instructions after the declaration.
				// For example, with a declaration, then a comment, then ebicsRequest, the loop
				// stops at ebicsRequest.
				while (rootNode.NodeType != XmlNodeType.Element)
				{
					if (rootNode.NextSibling == null)
					{
						throw new Exception("Xml without root element.");
					}
					rootNode = rootNode.NextSibling;
				}
			}
			catch (Exception ex)
			{
				lastException = ex;
				return false;
			}
			
			rootNodeName = rootNode.LocalName;
			
			try
			{
				// Only these six EBICS root element names are validated; any other name is
				// recorded as an unknown message type.
				switch (rootNodeName)
				{
					case "ebicsUnsecuredRequest":
					case "ebicsUnsignedRequest":
					case "ebicsNoPubKeyDigestsRequest":
					case "ebicsKeyManagementResponse":
					case "ebicsRequest":
					case "ebicsResponse":
						// Validation failures, including schema errors, arrive here as exceptions
						// and end in lastException.
						XmlValidateEbicsMessage(rootNodeName, ebicsDoc, ebicsNamespace);
						break;
					default:
						throw new Exception(string.Format("Unknown EBICS message type '{0}'.", rootNodeName));
				}
			}
			catch (Exception ex)
			{
				lastException = ex;
				return false;
			}
			
			noError = true;

			return noError;
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="msgBoxTitle"></param>
		public void DisplayDebugResult(string msgBoxTitle)
		{
			// The dialog builds its report from GetDetailedState, so it reflects the same neutral
			// values when the flag is off.
			if (!isClassTestEbicsMessage1Active) return;
			
			bool boolAnalyseValid;
			bool error;
			bool warning;
			Exception ex;
			uint errorCount;
			uint warningCount;
			GetDetailedState(out boolAnalyseValid, out error, out warning, out ex, out errorCount, out warningCount);
			
			string dbgMsg = string.Format("Message is: {0}\r\n", noError ? "OK" : "NOT OK");
			dbgMsg += string.Format("\r\nHas Errors: {0}\r\n", error ? "YES !" : "no");
			dbgMsg += string.Format("Has Warnings: {0}\r\n", warning ? "YES !" : "no");
			dbgMsg += string.Format("EBICS Version: {0}\t('H004' == EBICS 2.5)", ebicsVersion);
			if (ex != null)
			{
				dbgMsg += string.Format("\r\n\r\nLast Exception:\r\n{0}", ex.ToString());
			}
			
			if (errorCount > 0 || warningCount > 0)
			{
				dbgMsg += string.Format("\r\n\r\n# of validation errors: {0}\r\n# of validation warnings: {1}", errorCount, warningCount);
				
				if (errorCount > 0)
				{
					dbgMsg += "\r\n\r\nValidation Errors:";
					// Each row is fetched through GetXmlValidationMessage, which throws if the
					// rows and counters disagree.
					for (int i = 0; i < errorCount; i++)
					{
						dbgMsg += string.Format("\r\n\t{0}\t{1}", i, GetXmlValidationMessage(true, i));
					}
				}
				
				if (warningCount > 0)
				{
					dbgMsg += "\r\n\r\nValidation Warnings:";
					for (int i = 0; i < warningCount; i++)
					{
						dbgMsg += string.Format("\r\n\t{0}\t{1}", i, GetXmlValidationMessage(false, i));
					}
				}
			}

			// The icon is Error when noError is not set, Warning when only warnings exist, and
			// Information otherwise; answering No skips saving and opening.
			DialogResult dr = MessageBox.Show(dbgMsg + "\r\n- - - - - - - \r\nShow this XML?",
			                                  msgBoxTitle,
			                                  MessageBoxButtons.YesNo,
			                                  !noError ? MessageBoxIcon.Error : warningCount > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
			if (dr == DialogResult.No) return;
			
			FileInfo fi = new FileInfo(Application.ExecutablePath);
			string logFilePath = Path.Combine(fi.DirectoryName, "log");
			if (!Directory.Exists(logFilePath))
			{
				Directory.CreateDirectory(logFilePath);
			}
			
			string format = Path.Combine(logFilePath, "EBICS.{0}.{1}.Xml");
			
			string tmpFilePath = string.Empty;
			int i2 = 0;
			// Finds the first unused three-digit suffix. For example, if
			// EBICS.ebicsRequest.000.Xml exists but .001 does not, the message goes to .001.
			while(true)
			{
				tmpFilePath = string.Format(format, rootNodeName, i2.ToString("000"));
				if (!File.Exists(tmpFilePath)) break;
				i2++;
			}
			
			try 
			{
				// A write failure is swallowed, so the process below may still start with a file
				// that was not written.
				using (StreamWriter sw = new StreamWriter(tmpFilePath, false))
				{
					sw.Write(origEbicsMessage);
					sw.Close();
					sw.Dispose();
				}
			}
			catch(Exception)
			{
			}
			
			// Starts a process with the saved file path as its file name, so the file opens in
			// whatever the system associates with it.
			Process p = new Process() { StartInfo = { FileName = tmpFilePath } };
			p.Start();
		}
		
		
		#endregion public methods
		
		
		#region private methods
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="rootNodeName"></param>
		/// <param name="ebicsDoc"></param>
		/// <param name="ebicsNamespace"></param>
		private void XmlValidateEbicsMessage(string rootNodeName, XmlDocument ebicsDoc, string ebicsNamespace)
		{
			// The namespace is read from the node right after the declaration, or from the first
			// child when nothing follows it.
			string ebicsDocNS = (ebicsDoc.FirstChild.NextSibling == null ?
			                     ebicsDoc.FirstChild :
			                     ebicsDoc.FirstChild.NextSibling).NamespaceURI;

			// The indexer returns the first child element with this local name in that namespace;
			// the Version check dereferences it directly.
			XmlElement rootElement = ebicsDoc[rootNodeName, ebicsDocNS];
			
			if (!rootElement.HasAttribute("Version"))
			{
				throw new Exception("Version attribute missing.");
			}
			
			ebicsVersion = rootElement.GetAttribute("Version");
			
			string xsdFileName = string.Empty;
			string xsdDSigFileName = string.Empty;
			// Only H003 and H004 are supported; each maps to its own schema folder and main schema
			// file, and both use the same DSig schema file name.
			switch (ebicsVersion)
			{
				case "H003":
					xsdPartialPath = "xsd\\EBICS_H003";
					xsdFileName = "ebics.xsd";
					xsdDSigFileName = "xmldsig-core-schema.xsd";
					break;
				case "H004":
					xsdPartialPath = "xsd\\EBICS_H004";
					xsdFileName = "ebics_H004.xsd";
					xsdDSigFileName = "xmldsig-core-schema.xsd";
					break;
				default:
					throw new Exception(string.Format("Unkown EBICS version '{0}' found.", ebicsVersion));
			}

			FileInfo fi = new FileInfo(Application.ExecutablePath);
			// Schema paths resolve under the executable's directory, for example <exe
			// dir>\xsd\EBICS_H004\ebics_H004.xsd.
			xsdSourceFile = Path.Combine(fi.DirectoryName, xsdPartialPath, xsdFileName);
			if (!File.Exists(xsdSourceFile))
			{
				throw new Exception(string.Format("Cannot find file '{0}'.", xsdSourceFile));
			}

			xsdDSigCoreSchemaFile = Path.Combine(fi.DirectoryName, xsdPartialPath, xsdDSigFileName);
			if (!File.Exists(xsdDSigCoreSchemaFile))
			{
				throw new Exception(string.Format("Cannot find file '{0}'.", xsdDSigCoreSchemaFile));
			}
			
			// set Ebics namespace and reference to namespace http://www.w3.org/2000/09/xmldsig#
			
			bool ebicsNamespaceFound = false;
			bool ebicsDSigNamespaceFound = false;
			bool ebicsXsiNamespaceFound = false;
			// Records which of the default, ds and xsi namespace declarations the root already
			// carries, so that only missing ones are appended below.
			if (rootElement.HasAttributes)
			{
				for (int i = 0; i < rootElement.Attributes.Count; i++)
				{
					switch (rootElement.Attributes.Item(i).Name)
					{
						case "xmlns":
							ebicsNamespaceFound = true;
							continue;
						case "xmlns:ds":
							ebicsDSigNamespaceFound = true;
							continue;
						case "xmlns:xsi":
							ebicsXsiNamespaceFound = true;
							break;
					}
				}
			}
			
			if (!ebicsNamespaceFound)
			{
				XmlAttribute namespaceAttr = ebicsDoc.CreateAttribute("xmlns");
				// The default namespace value comes from the caller and is the same namespace the
				// main schema is registered under below.
				namespaceAttr.Value = ebicsNamespace;
				rootElement.Attributes.Append(namespaceAttr);
			}
			
			if (!ebicsDSigNamespaceFound)
			{
				XmlAttribute dSigNamespaceAttr = ebicsDoc.CreateAttribute("xmlns:ds");
				dSigNamespaceAttr.Value = "http://www.w3.org/2000/09/xmldsig#";
				rootElement.Attributes.Append(dSigNamespaceAttr);
			}
			
			if (!ebicsXsiNamespaceFound)
			{
				XmlAttribute xsiNamespaceAttr = ebicsDoc.CreateAttribute("xmlns:xsi");
				xsiNamespaceAttr.Value = "http://www.w3.org/2001/XMLSchema-instance";
				rootElement.Attributes.Append(xsiNamespaceAttr);
			}
			
			string tmpInStr = string.Empty;
			
			try
			{
				// tmpInStr tracks which schema file is being loaded so the wrapped exception names
				// the file that failed.
				tmpInStr = xsdDSigCoreSchemaFile;
				// xmldsig-core-schema.xsd
				XmlTextReader xsdSchemeDSigFileLoader = new XmlTextReader(xsdDSigCoreSchemaFile);
				xsdSchemeDSigFileLoader.XmlResolver = null;
				// DTD processing is enabled for the DSig schema reader.
				xsdSchemeDSigFileLoader.DtdProcessing = DtdProcessing.Parse;

				ebicsDoc.Schemas.Add("http://www.w3.org/2000/09/xmldsig#", xsdSchemeDSigFileLoader);
				
				tmpInStr = xsdSourceFile;
				XmlTextReader xsdSchemeFileLoader = new XmlTextReader(xsdSourceFile);
				xsdSchemeFileLoader.DtdProcessing = DtdProcessing.Parse;
				// The main EBICS schema is registered under the caller's namespace, so validation
				// matches only elements in that namespace.
				ebicsDoc.Schemas.Add(ebicsNamespace, xsdSchemeFileLoader);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Cannot load XmlScheme from file '{0}'.", tmpInStr), ex);
			}
			
			try
			{
				ValidationEventHandler xmlDocHandler = new ValidationEventHandler(ValidationEventHandler);
				// A fresh DataSetTestXml1 and zeroed counters make each run's row IDs start at 0
				// again.
				dataSetTestXml1 = new DataSetTestXml1();
				xmlValidationErrors = xmlValidationWarnings = 0;
				// With a handler supplied, schema errors and warnings are delivered as events
				// instead of stopping validation, so every problem is collected.
				ebicsDoc.Validate(xmlDocHandler);
			}
			catch (Exception ex)
			{
				throw new Exception("Cannot validate XmlDocument.", ex);
			}

			// Set before the error check so that GetDetailedState can still report warnings after
			// a run with errors.
			noWarning = (xmlValidationWarnings == 0);

			// Errors are turned into an exception so that AnalyseMessage returns false and keeps
			// the summary in lastException.
			if (xmlValidationErrors > 0)
			{
				throw new Exception(string.Format("Validation Errors: Detected {0} errors and {1} warnings.", xmlValidationErrors, xmlValidationWarnings));
			}
		}
		
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			switch (e.Severity)
			{
				case XmlSeverityType.Error:
					TableValidationErrors dr = new TableValidationErrors();
					// The ID is the counter value before the increment, so IDs run 0, 1, 2 and so
					// on, matching the indexes GetXmlValidationMessage accepts.
					dr.ID = xmlValidationErrors;
					dr.Message = e.Message;
					dataSetTestXml1.TableValidationErrors.Add(dr);
					
					xmlValidationErrors++;

					break;

				case XmlSeverityType.Warning:
					TableValidationWarnings dr2 = new TableValidationWarnings();
					// Warnings are numbered separately from errors, starting at 0 as well.
					dr2.ID = xmlValidationWarnings;
					dr2.Message = e.Message;
					dataSetTestXml1.TableValidationWarnings.Add(dr2);

					xmlValidationWarnings++;
					
					break;
			}
		}
		
		#endregion private methods;
	}
}
