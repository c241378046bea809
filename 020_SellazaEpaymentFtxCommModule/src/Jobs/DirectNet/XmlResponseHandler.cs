/*
 * Checks and unpacks the XML replies of the DirectNet bank exchange. IsValid picks a checker by
 * request type, and every checker starts from IsValidBasic, which reads ResultCode and
 * ResultDescription; the specialised checkers then require further nodes only when the bank
 * reported code 0. The Get methods parse the reply with XDocument and descend from the root
 * through ResponseContent to one named response element. They copy that element's children into
 * contract objects and return null when either wrapper is absent. All members are static and share
 * no state, so each call reads the XML string afresh.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
	#region

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;

	using Sellaza.Epayment.Ftx.CommModule.Common.Util;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;

	#endregion

	/// <summary>
	/// Holds no fields: validators report through out parameters and parsers return new objects, so
	/// calls can run in any order.
	/// </summary>
	public class XmlResponseHandler
	{

		/// <summary>
		/// The bool says whether the reply has the expected shape, not whether the bank accepted
		/// the request. True with a nonzero resultCode is a bank-side error carrying the bank's own
		/// code and text. False comes with a local code: 999 for a missing node, or 997 for an
		/// empty or non-numeric ResultCode.
		/// </summary>
		public static bool IsValid(string xml, RequestType requestType, out int resultCode, out string resultDescription)
		{
			switch (requestType)
			{
				case RequestType.UploadDta:
					return IsValidDtaUpload(xml, out resultCode, out resultDescription);
				case RequestType.DownloadEsrFileList:
					return IsValidEsrDownloadedFileList(xml, out resultCode, out resultDescription);
				case RequestType.DownloadMt940FileList:
					return IsValidMt940DownloadedFileList(xml, out resultCode, out resultDescription);
				// Both status updates only need the common list fields, timestamp and transaction
				// ID, so they share one checker.
				case RequestType.UpdateEsrFileStatus:
				case RequestType.UpdateMt940FileStatus:
					return IsValidDownloadedFileList(xml, out resultCode, out resultDescription);
				case RequestType.DownloadMt940:
					return IsValidDownloadedMt940File(xml, out resultCode, out resultDescription);

				// Any other request type gets only the ResultCode and ResultDescription check.
				default:
					return IsValidBasic(xml, out resultCode, out resultDescription);
			}
		}

		#region basics

		/// <summary>
		/// Order matters: ResultCode is read first, then ResultDescription, and the numeric parse
		/// comes last, so a reply lacking the description fails with 999 even if its code is
		/// unreadable. Example: ResultCode "12" with any description gives true and resultCode 12,
		/// while ResultCode "x1" with a description gives false and 997.
		/// </summary>
		private static bool IsValidBasic(string xml, out int resultCode, out string resultDescription)
		{
			// get resultCode
			var resultCodeString = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ResultCode", string.Empty);
			// A null value is kept apart from an empty one: null yields 999 and empty yields 997.
			if (resultCodeString == null)
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ResultCode>)";
				return false;
			}
			if (string.IsNullOrEmpty(resultCodeString))
			{
				resultCode = 997;
				resultDescription = "Invalid ResultCode received! (<ResultCode> empty)";
				return false;
			}

			// get resultDescription
			resultDescription = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ResultDescription", string.Empty);
			// Only null is rejected here, so an empty description still passes.
			if (resultDescription == null)
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ResultDescription>)";
				return false;
			}
			// A non-numeric code also reports 997, reusing the empty-code text.
			if (!int.TryParse(resultCodeString, out resultCode))
			{
				resultCode = 997;
				resultDescription = "Invalid ResultCode received! (<ResultCode> empty)";
				return false;
			}

			// everything ok so far ....
			return true;
		}

		#endregion

		#region special protocols

		/// <summary>
		/// Public so callers can check an upload reply directly; it follows the same return
		/// contract as IsValid.
		/// </summary>
		public static bool IsValidDtaUpload(string xml, out int resultCode, out string resultDescription)
		{
			// check basic protocol
			if (!IsValidBasic(xml, out resultCode, out resultDescription))
			{
				return false;
			}

			// if bank returns an error, stop here
			if (resultCode != 0)
			{
				return true;
			}

			// get serverTimestamp
			var serverTimestamp = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ServerTimestamp", string.Empty);
			if (string.IsNullOrEmpty(serverTimestamp))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ServerTimestamp>)";
				return false;
			}

			// get transactionID
			var transactionID = XmlUtil.GetFirstOrDefaultNodeValue(xml, "TransactionID", string.Empty);
			if (string.IsNullOrEmpty(transactionID))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<TransactionID>)";
				return false;
			}

			// get fileStatus
			var fileStatus = XmlUtil.GetFirstOrDefaultNodeValue(xml, "FileStatus", string.Empty);
			if (string.IsNullOrEmpty(fileStatus))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<FileStatus>)";
				return false;
			}

			// get protocolURL
			var protocolURL = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ProtocolURL", string.Empty);
			if (string.IsNullOrEmpty(protocolURL))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ProtocolURL>)";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same pattern as the upload check, but a successful MT940 download must carry
		/// NumberOfFiles instead of FileStatus and ProtocolURL. The count is not parsed here, so a
		/// value such as "abc" still passes.
		/// </summary>
		public static bool IsValidDownloadedMt940File(string xml, out int resultCode, out string resultDescription)
		{
			// check basic protocol
			if (!IsValidBasic(xml, out resultCode, out resultDescription))
			{
				return false;
			}

			// if bank returns an error, stop here
			if (resultCode != 0)
			{
				return true;
			}

			// get serverTimestamp
			var serverTimestamp = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ServerTimestamp", string.Empty);
			if (string.IsNullOrEmpty(serverTimestamp))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ServerTimestamp>)";
				return false;
			}

			// get transactionID
			var transactionID = XmlUtil.GetFirstOrDefaultNodeValue(xml, "TransactionID", string.Empty);
			if (string.IsNullOrEmpty(transactionID))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<TransactionID>)";
				return false;
			}

			// get numberOfFiles
			var numberOfFiles = XmlUtil.GetFirstOrDefaultNodeValue(xml, "NumberOfFiles", string.Empty);
			if (string.IsNullOrEmpty(numberOfFiles))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<NumberOfFiles>)";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Common base for the file-list and status-update replies: the basic fields, plus
		/// ServerTimestamp and TransactionID on success.
		/// </summary>
		private static bool IsValidDownloadedFileList(string xml, out int resultCode, out string resultDescription)
		{
			// check basic protocol
			if (!IsValidBasic(xml, out resultCode, out resultDescription))
			{
				return false;
			}

			// if bank returns an error, stop here
			if (resultCode != 0)
			{
				return true;
			}

			// get serverTimestamp
			var serverTimestamp = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ServerTimestamp", string.Empty);
			if (string.IsNullOrEmpty(serverTimestamp))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ServerTimestamp>)";
				return false;
			}

			// get transactionID
			var transactionID = XmlUtil.GetFirstOrDefaultNodeValue(xml, "TransactionID", string.Empty);
			if (string.IsNullOrEmpty(transactionID))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<TransactionID>)";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds on IsValidDownloadedFileList, so on success a list reply is checked for timestamp
		/// and transaction ID before its MT940GetFilelistResponse node.
		/// </summary>
		private static bool IsValidMt940DownloadedFileList(string xml, out int resultCode, out string resultDescription)
		{
			// check downloaded file list
			if (!IsValidDownloadedFileList(xml, out resultCode, out resultDescription))
			{
				return false;
			}

			// if bank returns an error, stop here
			if (resultCode != 0)
			{
				return true;
			}

			// get response
			var response = XmlUtil.GetFirstOrDefaultNodeValue(xml, "MT940GetFilelistResponse", string.Empty);
			if (string.IsNullOrEmpty(response))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<MT940GetFilelistResponse>)";
				return false;
			}

			return true;
		}

		/// <summary>
		/// ESR counterpart of the MT940 list check, looking for ZedGetFilelistResponse instead.
		/// </summary>
		private static bool IsValidEsrDownloadedFileList(string xml, out int resultCode, out string resultDescription)
		{
			// check downloaded file list
			if (!IsValidDownloadedFileList(xml, out resultCode, out resultDescription))
			{
				return false;
			}

			// if bank returns an error, stop here
			if (resultCode != 0)
			{
				return true;
			}

			// get response
			var response = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ZedGetFilelistResponse", string.Empty);
			if (string.IsNullOrEmpty(response))
			{
				resultCode = 999;
				resultDescription = "Unexpected page received! (<ZedGetFilelistResponse>)";
				return false;
			}

			return true;
		}

		#endregion

		#region content

		/// <summary>
		/// Collects every ContractCollection element anywhere in the document, not only under
		/// ResponseContent, in document order.
		/// </summary>
		public static List<ContractCollection> GetContractCollectionList(string xml)
		{
			// XDocument.Parse throws XmlException on malformed XML, so bad input surfaces as that
			// exception rather than as an empty list.
			var xDoc = XDocument.Parse(xml);
			if (xDoc == null)
			{
				throw new Exception("invalid data");
			}

			var contractCollectionList = new List<ContractCollection>();
			var descendants = xDoc.Descendants("ContractCollection");

			foreach (var element in descendants)
			{
				var contractCollection = new ContractCollection();
				var indexAttribute = element.Attributes("index").FirstOrDefault();
				var aliasAttribute = element.Attributes("alias").FirstOrDefault();
				var indexString = indexAttribute != null ? indexAttribute.Value : string.Empty;
				var index = 0;
				// A missing or non-numeric index leaves Index at 0, so several collections can
				// share index 0.
				int.TryParse(indexString, out index);
				contractCollection.Index = index;
				// The alias is wrapped for display: alias="Main" becomes "(Main)", and no alias
				// gives an empty string rather than "()".
				contractCollection.Alias = aliasAttribute != null ? "(" + aliasAttribute.Value + ")" : string.Empty;
				contractCollection.Value = element.Value ?? string.Empty;
				// element.Value already holds the text of real CDATA sections. The Replace calls
				// strip the marker strings only where they appear as literal text, and surrounding
				// whitespace is then trimmed.
				contractCollection.Value = contractCollection.Value.Replace("<![CDATA[", "").Replace("]]>", "").Trim();
				contractCollectionList.Add(contractCollection);
			}

			return contractCollectionList;
		}

		/// <summary>
		/// Returns null when ResponseContent or ZedGetFilelistResponse is missing, but an empty
		/// list when the response holds no ZedFileListEntry, so callers can tell a reply without
		/// the list from an empty list.
		/// </summary>
		public static List<FileListEntry> GetEsrFileList(string xml)
		{
			// The empty namespace makes these lookups match only unqualified element names.
			XNamespace nameSpace = string.Empty;

			var xDoc = XDocument.Parse(xml);
			if (xDoc == null || xDoc.Root == null)
			{
				throw new Exception("invalid data");
			}

			// ResponseContent must be a direct child of the root, while the elements below it are
			// found at any depth through Descendants.
			var responseContent = xDoc.Root.Elements(nameSpace + "ResponseContent").FirstOrDefault();
			if (responseContent == null)
			{
				return null;
			}

			var zedGetFilelistResponse = responseContent.Descendants(nameSpace + "ZedGetFilelistResponse").FirstOrDefault();
			if (zedGetFilelistResponse == null)
			{
				return null;
			}

			var fileListEntryList = new List<FileListEntry>();
			var zedFileListEntryList = zedGetFilelistResponse.Descendants(nameSpace + "ZedFileListEntry");
			if (zedFileListEntryList == null)
			{
				return fileListEntryList;
			}

			foreach (var zedFileListEntry in zedFileListEntryList)
			{
				var fileListEntry = new FileListEntry();
				// AccountNumber defaults to an empty string; the other fields keep the
				// FileListEntry defaults when their element is missing.
				fileListEntry.AccountNumber = string.Empty;

				// Each field takes the first matching descendant at any depth inside the entry.
				var accountNumber = zedFileListEntry.Descendants("AccountNumber").FirstOrDefault();
				if (accountNumber != null)
				{
					fileListEntry.AccountNumber = accountNumber.Value;
				}

				var filename = zedFileListEntry.Descendants("Filename").FirstOrDefault();
				if (filename != null)
				{
					fileListEntry.Filename = filename.Value;
				}

				var fileStatus = zedFileListEntry.Descendants("FileStatus").FirstOrDefault();
				if (fileStatus != null)
				{
					fileListEntry.FileStatus = fileStatus.Value;
				}

				var date = zedFileListEntry.Descendants("Date").FirstOrDefault();
				if (date != null)
				{
					fileListEntry.Date = date.Value;
				}

				var size = zedFileListEntry.Descendants("Size").FirstOrDefault();
				if (size != null)
				{
					fileListEntry.Size = size.Value;
				}

				var fileId = zedFileListEntry.Descendants("FileID").FirstOrDefault();
				if (fileId != null)
				{
					fileListEntry.FileId = fileId.Value;
				}

				fileListEntryList.Add(fileListEntry);
			}

			return fileListEntryList;
		}

		/// <summary>
		/// Reads a ZedDownloadFileResponse into a DxFileResponse, returning null under the same
		/// wrapper rules as the list parsers.
		/// </summary>
		public static DxFileResponse GetEsrFile(string xml)
		{
			XNamespace nameSpace = string.Empty;

			var xDoc = XDocument.Parse(xml);
			if (xDoc == null || xDoc.Root == null)
			{
				throw new Exception("invalid data");
			}

			var responseContent = xDoc.Root.Elements(nameSpace + "ResponseContent").FirstOrDefault();
			if (responseContent == null)
			{
				return null;
			}

			var zedDownloadFileResponse = responseContent.Descendants(nameSpace + "ZedDownloadFileResponse").FirstOrDefault();
			if (zedDownloadFileResponse == null)
			{
				return null;
			}

			var esrFile = new DxFileResponse();

			// A missing or non-numeric NumberOfFiles becomes 0. The count comes from that element
			// alone and is not compared with the number of ZedFile elements collected below.
			var numberOfFilesString = zedDownloadFileResponse.Descendants(nameSpace + "NumberOfFiles") != null && zedDownloadFileResponse.Descendants(nameSpace + "NumberOfFiles").FirstOrDefault() != null ? zedDownloadFileResponse.Descendants(nameSpace + "NumberOfFiles").FirstOrDefault().Value : string.Empty;

			var numberOfFiles = 0;
			int.TryParse(numberOfFilesString, out numberOfFiles);
			esrFile.NumberOfFiles = numberOfFiles;

			esrFile.DxFiles = new List<DxFile>();

			// Each ZedFile yields one DxFile, and FileContent is stored as the element's text
			// without any decoding.
			var zedFileList = zedDownloadFileResponse.Descendants(nameSpace + "ZedFile");
			foreach (var zedFile in zedFileList)
			{
				var dxfile = new DxFile();

				var filename = zedFile.Descendants("Filename").FirstOrDefault();
				if (filename != null)
				{
					dxfile.Filename = filename.Value;
				}

				var fileContent = zedFile.Descendants("FileContent").FirstOrDefault();
				if (fileContent != null)
				{
					dxfile.FileContent = fileContent.Value;
				}

				esrFile.DxFiles.Add(dxfile);
			}

			return esrFile;
		}
		
		/// <summary>
		/// MT940 twin of GetEsrFile, reading MT940DownloadFileResponse and its MT940File elements
		/// with the same null and count rules.
		/// </summary>
		public static DxFileResponse GetMt940File(string xml)
		{
			XNamespace nameSpace = string.Empty;

			var xDoc = XDocument.Parse(xml);
			if (xDoc == null || xDoc.Root == null)
			{
				throw new Exception("invalid data");
			}

			var responseContent = xDoc.Root.Elements(nameSpace + "ResponseContent").FirstOrDefault();
			if (responseContent == null)
			{
				return null;
			}

			var mt940DownloadFileResponse = responseContent.Descendants(nameSpace + "MT940DownloadFileResponse").FirstOrDefault();
			if (mt940DownloadFileResponse == null)
			{
				return null;
			}

			var mt940File = new DxFileResponse();

			var numberOfFilesString = mt940DownloadFileResponse.Descendants(nameSpace + "NumberOfFiles") != null && mt940DownloadFileResponse.Descendants(nameSpace + "NumberOfFiles").FirstOrDefault() != null ? mt940DownloadFileResponse.Descendants(nameSpace + "NumberOfFiles").FirstOrDefault().Value : string.Empty;

			var numberOfFiles = 0;
			int.TryParse(numberOfFilesString, out numberOfFiles);
			mt940File.NumberOfFiles = numberOfFiles;

			mt940File.DxFiles = new List<DxFile>();

			var mt940FileList = mt940DownloadFileResponse.Descendants(nameSpace + "MT940File");
			foreach (var mt940FileElement in mt940FileList)
			{
				var dxfile = new DxFile();

				var filename = mt940FileElement.Descendants("Filename").FirstOrDefault();
				if (filename != null)
				{
					dxfile.Filename = filename.Value;
				}

				var fileContent = mt940FileElement.Descendants("FileContent").FirstOrDefault();
				if (fileContent != null)
				{
					dxfile.FileContent = fileContent.Value;
				}

				mt940File.DxFiles.Add(dxfile);
			}

			return mt940File;
		}

		/// <summary>
		/// Follows GetEsrFileList, but AccountNumber is not preset to an empty string and Filename
		/// is trimmed.
		/// </summary>
		public static List<FileListEntry> GetMt940FileList(string xml)
		{
			XNamespace nameSpace = string.Empty;

			var xDoc = XDocument.Parse(xml);
			if (xDoc == null || xDoc.Root == null)
			{
				throw new Exception("invalid data");
			}

			var responseContent = xDoc.Root.Elements(nameSpace + "ResponseContent").FirstOrDefault();
			if (responseContent == null)
			{
				return null;
			}

			var mt940GetFileListResponse = responseContent.Descendants(nameSpace + "MT940GetFilelistResponse").FirstOrDefault();
			if (mt940GetFileListResponse == null)
			{
				return null;
			}

			var fileListEntryList = new List<FileListEntry>();
			var mt940FileListEntryList = mt940GetFileListResponse.Descendants(nameSpace + "MT940FileListEntry");
			if (mt940FileListEntryList == null)
			{
				return fileListEntryList;
			}

			foreach (var mt940FileListEntry in mt940FileListEntryList)
			{
				var fileListEntry = new FileListEntry();

				var accountNumber = mt940FileListEntry.Descendants("AccountNumber").FirstOrDefault();
				if (accountNumber != null)
				{
					fileListEntry.AccountNumber = accountNumber.Value;
				}

				var filename = mt940FileListEntry.Descendants("Filename").FirstOrDefault();
				if (filename != null)
				{
					// Only the file name is trimmed; the other fields keep any surrounding
					// whitespace.
					fileListEntry.Filename = filename.Value.Trim();
				}

				var fileStatus = mt940FileListEntry.Descendants("FileStatus").FirstOrDefault();
				if (fileStatus != null)
				{
					fileListEntry.FileStatus = fileStatus.Value;
				}

				var date = mt940FileListEntry.Descendants("Date").FirstOrDefault();
				if (date != null)
				{
					fileListEntry.Date = date.Value;
				}

				var size = mt940FileListEntry.Descendants("Size").FirstOrDefault();
				if (size != null)
				{
					fileListEntry.Size = size.Value;
				}

				var fileId = mt940FileListEntry.Descendants("FileID").FirstOrDefault();
				if (fileId != null)
				{
					fileListEntry.FileId = fileId.Value;
				}

				fileListEntryList.Add(fileListEntry);
			}

			return fileListEntryList;
		}

		/// <summary>
		/// Reads login tokens from DxiLoginResponse, returning null when it or ResponseContent is
		/// missing and an empty list when no Token element exists.
		/// </summary>
		public static List<Token> GetTokenList(string xml)
		{
			XNamespace nameSpace = string.Empty;

			var xDoc = XDocument.Parse(xml);
			if (xDoc == null || xDoc.Root == null)
			{
				throw new Exception("invalid data");
			}

			var responseContent = xDoc.Root.Elements(nameSpace + "ResponseContent").FirstOrDefault();
			if (responseContent == null)
			{
				return null;
			}

			var dxiLoginResponse = responseContent.Descendants(nameSpace + "DxiLoginResponse").FirstOrDefault();
			if (dxiLoginResponse == null)
			{
				return null;
			}

			var tokenList = new List<Token>();
			var descendants = dxiLoginResponse.Descendants("Token");
			foreach (var element in descendants)
			{
				var token = new Token();
				var indexAttribute = element.Attributes("index").FirstOrDefault();
				var typeAttribute = element.Attributes("type").FirstOrDefault();
				var indexString = indexAttribute != null ? indexAttribute.Value : string.Empty;
				var index = 0;
				// As with contract collections, a missing or bad index gives 0 and a missing type
				// gives an empty string.
				int.TryParse(indexString, out index);
				token.Index = index;
				token.Type = typeAttribute != null ? typeAttribute.Value : string.Empty;
				// The value is kept untrimmed, unlike ContractCollection.Value.
				token.Value = element.Value;
				tokenList.Add(token);
			}

			return tokenList;
		}

		/// <summary>
		/// Reads the single token described by DxiLoginTokenSelectionResponse, returning null when
		/// that element or ResponseContent is missing.
		/// </summary>
		public static Token GetTokenSelection(string xml)
		{
			XNamespace nameSpace = string.Empty;

			var xDoc = XDocument.Parse(xml);
			if (xDoc == null || xDoc.Root == null)
			{
				throw new Exception("invalid data");
			}

			var responseContent = xDoc.Root.Elements(nameSpace + "ResponseContent").FirstOrDefault();
			if (responseContent == null)
			{
				return null;
			}

			var dxiLoginTokenSelectionResponse = responseContent.Descendants(nameSpace + "DxiLoginTokenSelectionResponse").FirstOrDefault();
			if (dxiLoginTokenSelectionResponse == null)
			{
				return null;
			}

			// TokenType and TokenDesc must both be present, because their Value is read without a
			// null check and a missing one throws NullReferenceException. Only TokenChallenge is
			// optional, and it stays unset when absent.
			var tokenTypeElement = dxiLoginTokenSelectionResponse.Descendants("TokenType").FirstOrDefault();
			var tokenDescriptionElement = dxiLoginTokenSelectionResponse.Descendants("TokenDesc").FirstOrDefault();
			var tokenChallengeElement = dxiLoginTokenSelectionResponse.Descendants("TokenChallenge").FirstOrDefault();

			var token = new Token();
			token.Type = tokenTypeElement.Value;
			token.Description = tokenDescriptionElement.Value;
			if (tokenChallengeElement != null)
			{
				token.TokenChallenge = tokenChallengeElement.Value;
			}

			return token;
		}
		#endregion
	}
}
