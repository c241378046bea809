/*
 * Turns a downloaded zip into what the job expects, reading archives with Ionic.Zip and extracting
 * entries next to the file. ExtractZipArchiveWithEsr joins the entries into one file, and
 * ExtractZipArchive replaces the zip with a list of the extracted paths. Both first rename the zip
 * to "<name>.tmp" and put it back if they fail. ExtractZip moves the first XML entry to a target
 * name. Every extraction first passes EnsureEntryInsideFolder, which throws before an entry could
 * land outside the folder.
 */
using System.IO;
using Ionic.Zip;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// The result keeps the zip's name but holds the bytes of every file entry in archive
        /// order. For example, entries a.txt and b.txt give a file with a.txt's content followed by
        /// b.txt's.
        /// </summary>
        private void ExtractZipArchiveWithEsr(string sourceZip)
        {
            string sourceZipTemp = sourceZip + ".tmp";
            string targetXml = sourceZip;
            // A leftover .tmp file from an earlier run is removed so that File.Move does not fail
            // on an existing target.
            if (File.Exists(sourceZipTemp))
            {
                File.Delete(sourceZipTemp);
            }

            // From here on the original name is free for the output file.
            File.Move(sourceZip, sourceZipTemp);
            FileInfo fileInfoTemp = new FileInfo(sourceZipTemp);
            string tmpZipDir = fileInfoTemp.DirectoryName;
            try
            {
                using (FileStream targetStream = File.Create(targetXml))
                {
                    using (ZipFile zip = ZipFile.Read(sourceZipTemp))
                    {
                        foreach (ZipEntry entry in zip)
                        {
                            // A folder entry has no bytes to concatenate.
                            if (entry.IsDirectory)
                            {
                                continue;
                            }

                            EnsureEntryInsideFolder(tmpZipDir, entry);
                            // Each entry is extracted to disk, copied into the target stream and
                            // then its extracted copy is deleted.
                            entry.Extract(tmpZipDir, ExtractExistingFileAction.OverwriteSilently);
                            string extractedFile = Path.Combine(tmpZipDir, entry.FileName);
                            using (FileStream sourceStream = File.OpenRead(extractedFile))
                            {
                                sourceStream.CopyTo(targetStream);
                            }

                            File.Delete(extractedFile);
                        }
                    }

                    targetStream.Close();
                    targetStream.Dispose();
                }

                // Reached only after the target stream is closed, when the temporary zip is no
                // longer needed.
                File.Delete(sourceZipTemp);
            }
            catch (System.Exception zipError)
            {
                // On failure the error is logged, the zip is put back in place of the partial
                // target, and the error goes on to the caller.
                WriteLog("ExtractZipArchive(" + sourceZip + "): Cannot extract ZipArchive. Exception\r\n" + zipError.ToString());
                File.Delete(targetXml);
                File.Move(sourceZipTemp, sourceZip);
                throw;
            }
        }

        /// <summary>
        /// Replaces the zip with a text file of the same name. Its first line is "+++ Result File
        /// List +++", followed by the full path of each extracted entry. The extracted files stay
        /// in the zip's folder.
        /// </summary>
        private void ExtractZipArchive(string sourceZip)
        {
            string sourceZipTemp = sourceZip + ".tmp";
            string targetXml = sourceZip;
            if (File.Exists(sourceZipTemp))
            {
                File.Delete(sourceZipTemp);
            }

            File.Move(sourceZip, sourceZipTemp);
            WriteLog(string.Format("\t- Moved '{0}' to '{1}'", sourceZip, sourceZipTemp));
            FileInfo fileInfoTemp = new FileInfo(sourceZipTemp);
            string tmpZipDir = fileInfoTemp.DirectoryName;
            try
            {
                WriteLog(string.Format("\t- Create file '{0}'", targetXml));
                // The false argument opens the file for overwriting, not appending.
                using (StreamWriter targetStream = new StreamWriter(targetXml, false))
                {
                    targetStream.WriteLine("+++ Result File List +++");
                    WriteLog("\t\t- WriteLine('+++ Result File List+++');");
                    using (ZipFile zip = ZipFile.Read(sourceZipTemp))
                    {
                        // Unlike the ESR variant, folder entries are not skipped here, so they are
                        // extracted as folders and listed as well.
                        foreach (ZipEntry entry in zip)
                        {
                            EnsureEntryInsideFolder(tmpZipDir, entry);
                            entry.Extract(tmpZipDir, ExtractExistingFileAction.OverwriteSilently);
                            string extractedFile = Path.Combine(tmpZipDir, entry.FileName);
                            targetStream.WriteLine(extractedFile);
                            WriteLog(string.Format("\t\t- WriteLine('{0}');", extractedFile));
                        }
                    }

                    targetStream.Close();
                    targetStream.Dispose();
                }

                File.Delete(sourceZipTemp);
                WriteLog(string.Format("\t- tempFile '{0}' deleted.", sourceZipTemp));
            }
            catch (System.Exception zipError)
            {
                WriteLog("ExtractZipArchive(" + sourceZip + "): Cannot extract ZipArchive. Exception\r\n" + zipError.ToString());
                File.Delete(targetXml);
                File.Move(sourceZipTemp, sourceZip);
                throw;
            }
        }

        /// <summary>
        /// Extracts every entry into the target's folder, or into the zip's folder when
        /// createTargetFileXml is false. With createTargetFileXml, the first ".xml" entry is moved
        /// to targetFileXml and the zip is deleted. If there is no XML entry, the zip itself is
        /// renamed to targetFileXml. A missing source zip leaves everything untouched.
        /// </summary>
        private void ExtractZip(string sourceZipFile, string targetFileXml, bool createTargetFileXml)
        {
            if (!File.Exists(sourceZipFile))
            {
                return;
            }

            // File.Move throws if its target exists, so an old target is removed first.
            if (createTargetFileXml && File.Exists(targetFileXml))
            {
                File.Delete(targetFileXml);
            }

            FileInfo fileInfo = new FileInfo(createTargetFileXml ? targetFileXml : sourceZipFile);
            string tmpZipDir = fileInfo.DirectoryName;
            bool xmlExtracted = false;
            using (ZipFile zip = ZipFile.Read(sourceZipFile))
            {
                foreach (ZipEntry entry in zip)
                {
                    EnsureEntryInsideFolder(tmpZipDir, entry);
                    entry.Extract(tmpZipDir, ExtractExistingFileAction.OverwriteSilently);
                    if (createTargetFileXml && !xmlExtracted)
                    {
                        // A case-insensitive test that the name ends in ".xml". In "a.XML" (length
                        // 5) the match is at 1, which is above 0, so it passes. In "a.xml.bak" the
                        // match is also at 1, which is not above 4, so it fails.
                        if (entry.FileName.ToLower().LastIndexOf(".xml") > entry.FileName.Length - 5)
                        {
                            string extractedFile = Path.Combine(tmpZipDir, entry.FileName);
                            File.Move(extractedFile, targetFileXml);
                            xmlExtracted = true;
                        }
                    }
                }
            }

            if (createTargetFileXml)
            {
                if (xmlExtracted)
                {
                    File.Delete(sourceZipFile);
                }
                else
                {
                    // With no XML entry found, the archive itself takes the target name.
                    File.Move(sourceZipFile, targetFileXml);
                }
            }
        }

        /// <summary>
        /// Throws IOException when an entry name such as "..\x.txt" resolves outside the folder. An
        /// empty folder stands for the current directory.
        /// </summary>
        private static void EnsureEntryInsideFolder(string folder, ZipEntry entry)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator keeps a folder "C:\data" from accepting paths under
            // "C:\data2".
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }

            // Combining and then normalising resolves ".." segments before the prefix test.
            string fullTarget = Path.GetFullPath(Path.Combine(fullFolder, entry.FileName));
            if (!fullTarget.StartsWith(fullFolder, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("Zip entry '{0}' lies outside the folder '{1}'.", entry.FileName, fullFolder));
            }
        }
    }
}
