using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using System.IO.Compression;
using ZalviRia.ServiceContracts;

namespace ZalviRia
{
	/// <summary>
	/// Description of XFileCompression.
	/// </summary>
	public class XFileCompression : IFileCompression
	{
		/// <summary>
		/// The ZIP local file header signature, compared as a little-endian 32-bit value.
		/// </summary>
		private const int ZIP_LEAD_BYTES = 0x04034b50;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sourceFilePath"></param>
		/// <param name="dstFilePath"></param>
		/// <returns></returns>
		public bool CompressFile(string sourceFilePath, string dstFilePath)
		{
			return compressFileUsingZip(sourceFilePath, dstFilePath);
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sourceFilePath"></param>
		/// <param name="dstFilePath"></param>
		/// <returns></returns>
		public bool UncompressFile(string sourceFilePath, string dstFilePath)
		{
			bool isBackupCompressed = true;
			try
			{
				// Extracts into the directory given by dstFilePath, or, when it is empty, into a
				// "decompress" folder beside the source.
				// Extraction throws if a file with the same name already exists there, and that is
				// reported as false.
				string sDir = string.IsNullOrEmpty(dstFilePath) ? Path.Combine(Path.GetDirectoryName(sourceFilePath), "decompress") : dstFilePath;
				ZipFile.ExtractToDirectory(sourceFilePath, sDir);
			}
			catch (Exception)
			{
				isBackupCompressed = false;
			}
			
			return isBackupCompressed;
		}
		
		
		
		#region protected methods
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sourceFilePath"></param>
		/// <param name="targetZip"></param>
		/// <returns></returns>
		protected bool compressFileUsingZip(string sourceFilePath, string targetZip)
		{
			bool isBackupCompressed = true;
			try
			{
				// first copy to directory 'compress'

				string compressDir = Path.Combine(Path.GetDirectoryName(sourceFilePath), "compress");
				if (!Directory.Exists(compressDir))
				{
					Directory.CreateDirectory(compressDir);
				}
				else
				{
					// Old files are cleared so that only the current source file ends up in the
					// archive.
					IEnumerable<string> fi = Directory.EnumerateFiles(compressDir);
					if (fi.Count() != 0)
					{
						foreach(string s in fi)
						{
							File.Delete(s);
						}
					}
				}

				// The copy is made before the source may be deleted below, so the data survives
				// even when the source path and the target path are the same.
				File.Copy(sourceFilePath, Path.Combine(compressDir, Path.GetFileName(sourceFilePath)), true);

				if (sourceFilePath == targetZip)
				{
					File.Delete(sourceFilePath);
				}
				
				string dstZip = string.Empty;
				if (Path.GetExtension(targetZip) != "zip")
				{
					dstZip = ChangeFileNameExtension(targetZip, ".zip");
				}
				else
				{
					dstZip = targetZip;
				}
				
				// Throws if the target zip already exists. The catch turns that into a false
				// result.
				ZipFile.CreateFromDirectory(compressDir, dstZip);
			}
			catch (Exception)
			{
				isBackupCompressed = false;
			}
			
			return isBackupCompressed;
		}
		
		public string ChangeFileNameExtension(string targetZip, string v)
		{
			string pathDir = Path.GetDirectoryName(targetZip);
			string fName = Path.GetFileNameWithoutExtension(targetZip);
			
			// For example, "C:\a\b.txt" with ".zip" becomes "C:\a\b.zip".
			return Path.Combine(pathDir, fName + v);
		}

		
		public bool IsValidZipArchive(string filePath)
		{
			bool isValidZip = true;
			FileStream fs = null;
			try
			{
				fs = File.Open(filePath, FileMode.Open);
				fs.Seek(0, SeekOrigin.Begin);
				byte[] leadBytes = new byte[4];
				// A file shorter than four bytes leaves the rest of the buffer as zero, which
				// never matches the signature.
				fs.Read(leadBytes, 0, 4);
				int zipLeadBytesValue = BitConverter.ToInt32(leadBytes, 0);
				isValidZip = (zipLeadBytesValue == ZIP_LEAD_BYTES);
			}
			catch (Exception)
			{
				isValidZip = false;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
				}
			}
			
			return isValidZip;
		}
		
		#endregion protected methods

	}
}
