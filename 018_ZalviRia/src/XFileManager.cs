/*
 * Wraps System.IO file operations in asynchronous methods, each running its blocking call on a
 * thread-pool task through Task.Run. Most file names are resolved against one application folder
 * fixed in the constructor. The overloads taking isTemporaryLocation choose between that folder
 * and the system temp path, then delegate to private full-path helpers. Many public methods catch
 * failures and report them as null or false, and CopyFile and MoveFile drop them silently, whereas
 * the temp-aware helpers rethrow the original exception. Text is read and written as Latin-1
 * except by the append helpers, and ReadFile with GetNumSegments split a file into fixed-size,
 * 1-based segments.
 */
namespace ZalviRia
{
    using System;
    using System.Collections.Generic;
	using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts;
    using ZalviRia.ServiceContracts.Data;

    public class XFileManager : IFileManager
    {
        /// <summary>
        /// Name passed to Encoding.GetEncoding; Latin-1 maps each character from U+0000 to U+00FF
        /// to one byte, so characters above that range are replaced by the encoder fallback when
        /// writing.
        /// </summary>
        const string _LATIN1 = "ISO-8859-1";
        /// <summary>
        /// Base for relative names; Path.Combine returns its second argument unchanged when that
        /// argument is rooted, so absolute paths also work with every method that combines with
        /// this folder.
        /// </summary>
        private readonly string _applicationFolder;
        /// <summary>
        /// Set from Path.GetTempPath and never created or checked here; only the
        /// isTemporaryLocation overloads use it.
        /// </summary>
        private readonly string _tempApplicationFolder;

        /// <summary>
        /// A null or empty rootFolder falls back to the process's current directory. The folder,
        /// with any missing parents, is created when absent so later relative writes find it; a
        /// CreateDirectory failure throws out of the constructor.
        /// </summary>
        public XFileManager(string rootFolder)
        {
            _applicationFolder = rootFolder;
            if (string.IsNullOrEmpty(rootFolder))
            {
                _applicationFolder = Environment.CurrentDirectory;
            }

            if (!Directory.Exists(_applicationFolder)) Directory.CreateDirectory(_applicationFolder);

			_tempApplicationFolder = Path.GetTempPath();
        }

        public string ApplicationFolder { get { return _applicationFolder; } }

        /// <summary>
        /// With openIfExists true, OpenOrCreate keeps an existing file's content and starts at
        /// position 0. With false, CreateNew fails if the file exists, and that failure, like any
        /// other, yields null. The caller owns and must dispose the returned stream, which other
        /// handles may read and write concurrently.
        /// </summary>
        public async Task<Stream> CreateFile(string fileName, bool openIfExists)
        {
            Stream fs = null;

            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                // fs is assigned inside the lambda and read after the await, so it stays null only
                // when the FileStream constructor threw.
                if (openIfExists) await Task.Run(() => fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite));
                else await Task.Run(() => fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite));
            }
            catch (Exception ex)
            {
                return null;
            }

            return fs;
        }

        /// <summary>
        /// Returns false both when the file is missing and when File.Exists throws, so false does
        /// not tell the two apart.
        /// </summary>
        public async Task<bool> Exists(string fileName)
        {
            var exists = false;

            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                if (await Task.Run(() => File.Exists(filePath))) exists = true;
            }
            catch (Exception ex)
            {
                return false;
            }

            return exists;
        }

        /// <summary>
        /// Opens an existing file for read and write without creating it; a missing file or any
        /// other failure returns null instead of throwing. The caller disposes the stream.
        /// </summary>
        public async Task<Stream> OpenFile(string fileName)
        {
            Stream fs = null;

            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                await Task.Run(() => fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));
            }
            catch (Exception ex)
            {
                return null;
            }

            return fs;
        }

        /// <summary>
        /// The argument is used as a file path exactly as given, not combined with the application
        /// folder, and opened read-only; on any failure, such as a missing file, null is returned.
        /// </summary>
        public async Task<Stream> OpenFileFromUrlString(string url)
        {
            Stream fs = null;

            try
            {
				await Task.Run(() => fs = new FileStream(url, FileMode.Open, FileAccess.Read));
            }
            catch (Exception ex)
            {
                return null;
            }

            return fs;
        }

        /// <summary>
        /// Replaces the whole file, creating it if needed, with the text plus one line terminator,
        /// encoded as Latin-1; any write failure returns false.
        /// </summary>
        public async Task<bool> WriteLine(string fileName, string text)
        {
            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                await Task.Run(() => File.WriteAllLines(filePath, new string[] {text}, System.Text.Encoding.GetEncoding(_LATIN1)));
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Like WriteLine, but writes the text with no trailing line terminator, replacing existing
        /// content.
        /// </summary>
        public async Task<bool> Write(string fileName, string text)
        {
            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                await Task.Run(() => File.WriteAllText(filePath, text, System.Text.Encoding.GetEncoding(_LATIN1)));
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates or overwrites the file with exactly the given bytes; no encoding is involved,
        /// and failures return false.
        /// </summary>
        public async Task<bool> WriteBytes(string fileName, byte[] bytes)
        {
            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                await Task.Run(() => File.WriteAllBytes(filePath, bytes));
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads every line of a file whose path is used as given, not joined to the application
        /// folder. Returns null on failure and an empty list for an empty file.
        /// </summary>
        public async Task<List<string>> ReadAllLinesFromResources(string fileName)
        {
            var content = new List<string>();

            try
            {
				await Task.Run(() =>
				{
					// Opened for Read with shared ReadWrite access, so a file another handle has
					// open can still be read.
					using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						// Lines are decoded as Latin-1; ReadLine strips the \r\n or \n terminator,
						// so a file holding "a\r\nb\r\n" yields two entries, "a" and "b".
						using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.GetEncoding(_LATIN1)))
						{
							while (!sr.EndOfStream) content.Add(sr.ReadLine());
						}
					}
				});
            }
            catch (Exception)
            {
                return null;
            }

            return content;
        }

        /// <summary>
        /// File.Delete does not throw when the file is already absent, so a missing file still
        /// returns true; a missing directory or a locked file returns false.
        /// </summary>
        public async Task<bool> DeleteFile(string fileName)
        {
            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                await Task.Run(() => File.Delete(filePath));
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills an XFileAttributes from FileInfo and the file's attribute flags. A missing file
        /// makes File.GetAttributes throw, so null is returned rather than a partly filled object.
        /// </summary>
        public async Task<XFileAttributes> GetDetails(string fileName)
        {
            var xfa = new XFileAttributes();

            var filePath = Path.Combine(_applicationFolder, fileName);

            try
            {
                await Task.Run(() =>
                {
                    var fi = new FileInfo(filePath);
                    var fas = File.GetAttributes(filePath);

                    xfa.Size = fi.Length;
                    xfa.Name = fi.Name;
                    xfa.FullName = fi.FullName;
                    xfa.Extension = fi.Extension;
                    // The flags enum formats as a comma list such as "Hidden, Archive";
                    // lowercased, that contains "hidden", so IsHidden is set, and the same test on
                    // "system" sets IsSystem.
                    if (fas.ToString().ToLower().Contains("hidden")) xfa.IsHidden = true;
                    if (fas.ToString().ToLower().Contains("system")) xfa.IsSystem = true;
                });
            }
            catch (Exception ex)
            {
                return null;
            }

            return xfa;
        }

        /// <summary>
        /// Both names are joined to the application folder. Any failure, such as an existing
        /// destination while overWrite is false, is caught, so the returned task completes without
        /// signalling it.
        /// </summary>
        public async Task CopyFile(string sourceFileName, string destFileName, bool overWrite)
        {
            try
            {
                var sourceFileNameFix = Path.Combine(_applicationFolder, sourceFileName);
                var destFileNameFix = Path.Combine(_applicationFolder, destFileName);

                await Task.Run(() => File.Copy(sourceFileNameFix, destFileNameFix, overWrite));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same path handling as CopyFile; File.Move with two arguments throws if the destination
        /// exists, and that exception, like any other here, is caught and not reported.
        /// </summary>
        public async Task MoveFile(string sourceFileName, string destFileName)
        {
            try
            {
                var sourceFileNameFix = Path.Combine(_applicationFolder, sourceFileName);
                var destFileNameFix = Path.Combine(_applicationFolder, destFileName);

                await Task.Run(() => File.Move(sourceFileNameFix, destFileNameFix));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copy a Stream to local storage, writing into a new or an existing file.
        /// </summary>
        /// <param name="sourceStream">Stream to read from, typically HttpContent.ReadAsStreamAsync.</param>
        /// <param name="newFileName">File name to create or open.</param>
        public async Task<bool> CopyStreamToLocalStorage(Stream sourceStream, string newFileName)
        {
            // CreateFile opens with OpenOrCreate, so the file is cut to the copied length to drop
            // any old tail bytes of an existing longer file.
            try
            {
                // Create or open the file, get stream to it.
                using (var targetStream = await CreateFile(newFileName, true))
                {
                    // CopyTo copies from the source's current position to its end; if CreateFile
                    // returned null, this call throws and the method returns false.
                    sourceStream.CopyTo(targetStream);
                    // With an old 900-byte file and 600 copied bytes, Position is 600, so
                    // SetLength(600) drops bytes 600 to 899.
                    targetStream.SetLength(targetStream.Position);
                    // On success the source stream is closed here, so callers must not read it
                    // afterwards; a failure before this line leaves it open.
                    sourceStream.Close();
                    targetStream.Close();
                }
            }
            catch (Exception e)
            {
                // The full exception text goes to the console and the caller only sees false.
                Console.WriteLine("CopyStreamToLocalStorage() Error: " + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the system temp path or the application folder by isTemporaryLocation; unlike
        /// Exists(string), nothing is caught, so an exception from File.Exists propagates.
        /// </summary>
        public async Task<bool> Exists(string fileName, bool isTemporaryLocation)
        {
            var filePath = string.Empty;
            if (isTemporaryLocation) filePath = Path.Combine(_tempApplicationFolder, fileName);
            else filePath = Path.Combine(_applicationFolder, fileName);

            var exists = false;

            await Task.Run(() => exists = File.Exists(filePath));

            return exists;
        }

        /// <summary>
        /// Creates an empty file, or truncates an existing one to zero bytes, in the chosen folder;
        /// returns true or throws the original exception from the private helper.
        /// </summary>
        public async Task<bool> CreateFileTask(string fileName, bool isTemporaryLocation)
        {
            var filePath = string.Empty;
            if (isTemporaryLocation)
                filePath = Path.Combine(_tempApplicationFolder, fileName);
            else filePath = Path.Combine(_applicationFolder, fileName);

            return await CreateFileTask(filePath);
        }

        /// <summary>
        /// Deletes from the chosen folder; exceptions propagate instead of becoming false, while a
        /// missing file succeeds because File.Delete ignores it.
        /// </summary>
        public async Task<bool> DeleteFileTask(string fileName, bool isTemporaryLocation)
        {
            var filePath = string.Empty;
            if (isTemporaryLocation)
                filePath = Path.Combine(_tempApplicationFolder, fileName);
            else
                filePath = Path.Combine(_applicationFolder, fileName);

            return await DeleteFileTask(filePath);
        }

        /// <summary>
        /// Appends the text and a line terminator in the chosen folder, creating the file if it
        /// does not exist; errors propagate.
        /// </summary>
        public async Task<bool> AppendLineTask(string fileName, bool isTemporaryLocation, string text)
        {
            var filePath = string.Empty;
            if (isTemporaryLocation) filePath = Path.Combine(_tempApplicationFolder, fileName);
            else filePath = Path.Combine(_applicationFolder, fileName);

            return await AppendLineTask(filePath, text);
        }

        /// <summary>
        /// Appends the text without a terminator in the chosen folder, creating the file if needed;
        /// errors propagate.
        /// </summary>
        public async Task<bool> AppendAllTextTask(string fileName, bool isTemporaryLocation, string text)
        {
            var filePath = string.Empty;
            if (isTemporaryLocation) filePath = Path.Combine(_tempApplicationFolder, fileName);
            else filePath = Path.Combine(_applicationFolder, fileName);

            return await AppendAllTextTask(filePath, text);
        }

        /// <summary>
        /// Returns the whole file decoded as Latin-1, or throws, for example FileNotFoundException
        /// when the file is absent.
        /// </summary>
        public async Task<string> ReadAllTextTask(string fileName, bool isTemporaryLocation)
        {
            var filePath = string.Empty;
            if (isTemporaryLocation) filePath = Path.Combine(_tempApplicationFolder, fileName);
            else filePath = Path.Combine(_applicationFolder, fileName);

            return await ReadAllTextTask(filePath);
        }

        /// <summary>
        /// Reads the whole file from the application folder into memory; there is no catch, so a
        /// missing file faults the returned task with FileNotFoundException.
        /// </summary>
        public async Task<byte[]> ReadAllBytes(string fileName)
        {
            byte[] buffer = null;

            var filePath = Path.Combine(_applicationFolder, fileName);

            await Task.Run(() => buffer = File.ReadAllBytes(filePath));

            return buffer;
        }

        /// <summary>
        /// Returns segment segmentNumber, counted from 1, of segmentSize bytes; sourceFile is used
        /// as given. For a 2500-byte file with size 1000, segment 1 is bytes 0 to 999, segment 3 is
        /// the last 500 bytes, and segment 4 throws.
        /// </summary>
        public async Task<byte[]> ReadFile(string sourceFile, int segmentNumber, int segmentSize)
        {
            var fInfo = new FileInfo(sourceFile);
            byte[] plainOrderDataBuffer = null;

            await Task.Run(() =>
            {
                using (var fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                {
                    // Offset of the segment's first byte: segment 3 of size 1000 starts at (3 - 1)
                    // * 1000 = 2000.
                    var bytesCounter = (segmentNumber - 1) * segmentSize;
                    // An offset at or past the end is rejected; this also makes segment 1 of an
                    // empty file throw, since 0 >= 0.
                    if (bytesCounter >= fInfo.Length)
                        throw new Exception("Invalid Segment number. Cannot read behind EOF.");

                    var remainingBytes = segmentSize;

                    // Shortens the last segment: 2000 + 1000 > 2500, so only 2500 - 2000 = 500
                    // bytes are read.
                    if (bytesCounter + remainingBytes > fInfo.Length)
                        remainingBytes = Convert.ToInt32(fInfo.Length - bytesCounter);

                    fs.Seek(bytesCounter, SeekOrigin.Begin);

                    // The encoding only affects character reads, and ReadBytes returns raw bytes;
                    // closing this reader also closes fs.
                    var bReader = new BinaryReader(fs, System.Text.Encoding.Default);

                    plainOrderDataBuffer = bReader.ReadBytes(remainingBytes);

                    bReader.Close();
                }
            });

            return plainOrderDataBuffer;
        }

        /// <summary>
        /// Returns the number of whole or partial segments. A 2500-byte file with size 1000
        /// gives 3; an exact multiple such as 2000 gives 2. A segmentSize of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public async Task<int> GetNumSegments(string sourceFile, int segmentSize)
        {
            if (string.IsNullOrEmpty(sourceFile))
                throw new Exception("'sourceFile' is NULL or empty.");

            long numSegments = 0;

            await Task.Run(() =>
            {
                // A missing file raises FileNotFoundException, which faults the returned task.
                if (!File.Exists(sourceFile))
                    throw new FileNotFoundException("GetNumSegments() cannot find file.", "sourceFile");

                var fInfo = new FileInfo(sourceFile);

                // Integer division of the last byte's offset; the +1 below counts its segment.
                numSegments = (fInfo.Length - 1) / segmentSize;

                return;
            });

            // For segmentSize above 1, an empty file gives -1 / segmentSize, which C# truncates
            // toward zero to 0, so the count is 1; with segmentSize 1 it gives -1 and a count of
            // 0. Convert.ToInt32 throws OverflowException past int.MaxValue.
            return Convert.ToInt32(numSegments + 1);
        }

        /// <summary>
        /// Creates the file or truncates it to zero bytes; the stream from File.Create is disposed
        /// at once, so no handle stays open. Every catch below only captures its exception for the
        /// rethrow after the try.
        /// </summary>
        private async Task<bool> CreateFileTask(string fullFilePath)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo capturedException = null;
            try
            {
                await Task.Run(() => { using (File.Create(fullFilePath)) { }; });

                return true;
            }
            catch (System.ArgumentNullException ane)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ane);
            }
            catch (System.ArgumentException ae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ae);
            }
            catch (System.NotSupportedException nse)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(nse);
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(dnfe);
            }
            catch (System.IO.PathTooLongException ptle)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ptle);
            }
            catch (System.IO.IOException ioe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ioe);
            }
            catch (System.Security.SecurityException se)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(se);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(uae);
            }
            catch (System.Exception ex)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            // Throw raises the captured exception with its original stack trace, so callers see
            // the File.Create error itself; the method therefore either returns true or throws.
            if (capturedException != null)
            {
                capturedException.Throw();
                return false;
            }
            return false;
        }

        /// <summary>
        /// File.AppendText creates a missing file and writes UTF-8; the file is opened on the
        /// calling thread and only the write runs in Task.Run. Disposing the writer flushes the
        /// line before true is returned, and failures are rethrown as in CreateFileTask.
        /// </summary>
        private async Task<bool> AppendLineTask(string fullFilePath, string text)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo capturedException = null;
            try
            {
                using (StreamWriter textWriter_ = File.AppendText(fullFilePath))
                {
                    await Task.Run(() => textWriter_.WriteLine(text));
                }

                return true;
            }
            catch (System.ArgumentNullException ane)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ane);
            }
            catch (System.ArgumentException ae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ae);
            }
            catch (System.NotSupportedException nse)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(nse);
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(dnfe);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(fnfe);
            }
            catch (System.IO.PathTooLongException ptle)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ptle);
            }
            catch (System.IO.IOException ioe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ioe);
            }
            catch (System.Security.SecurityException se)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(se);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(uae);
            }
            catch (System.Exception ex)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null)
            {
                capturedException.Throw();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same capture-and-rethrow pattern; File.Delete on an absent file succeeds, so true is
        /// returned.
        /// </summary>
        private async Task<bool> DeleteFileTask(string fullFilePath)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo capturedException = null;
            try
            {
                await Task.Run(() => File.Delete(fullFilePath));
                return true;
            }
            catch (System.ArgumentNullException ane)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ane);
            }
            catch (System.ArgumentException ae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ae);
            }
            catch (System.NotSupportedException nse)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(nse);
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(dnfe);
            }
            catch (System.IO.PathTooLongException ptle)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ptle);
            }
            catch (System.IO.IOException ioe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ioe);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(uae);
            }
            catch (System.Exception ex)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null)
            {
                capturedException.Throw();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Decodes the whole file as Latin-1 and returns the text, or rethrows the captured
        /// exception with its original stack trace.
        /// </summary>
        private async Task<string> ReadAllTextTask(string fullFilePath)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo capturedException = null;
            var txt = string.Empty;
            try
            {
                await Task.Run(() => txt = File.ReadAllText(fullFilePath, System.Text.Encoding.GetEncoding(_LATIN1)));
                return txt;
            }
            catch (System.ArgumentNullException ane)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ane);
            }
            catch (System.ArgumentException ae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ae);
            }
            catch (System.IO.PathTooLongException ptle)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ptle);
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(dnfe);
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(fnfe);
            }
            catch (System.IO.IOException ioe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ioe);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(uae);
            }
            catch (System.NotSupportedException nse)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(nse);
            }
            catch (System.Exception ex)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null)
            {
                capturedException.Throw();
            }
            return txt;
        }

        /// <summary>
        /// File.AppendAllText creates the file if missing and appends the text with no terminator,
        /// in UTF-8 rather than the Latin-1 used by Write and ReadAllTextTask.
        /// </summary>
        private async Task<bool> AppendAllTextTask(string fullFilePath, string text)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo capturedException = null;
            try
            {
                await Task.Run(() => File.AppendAllText(fullFilePath, text));
                return true;
            }
            catch (System.ArgumentNullException ane)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ane);
            }
            catch (System.ArgumentException ae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ae);
            }
            catch (System.IO.PathTooLongException ptle)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ptle);
            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(dnfe);
            }
            catch (System.IO.IOException ioe)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ioe);
            }
            catch (System.UnauthorizedAccessException uae)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(uae);
            }
            catch (System.NotSupportedException nse)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(nse);
            }
            catch (System.Security.SecurityException se)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(se);
            }
            catch (System.Exception ex)
            {
                capturedException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null)
            {
                capturedException.Throw();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Turns the process name into a file-name-safe string: spaces and every invalid file-name
        /// or path character become underscores, so "My App" becomes "My_App".
        /// </summary>
        private string GetAppFriendlyName()
        {
            var appName = Process.GetCurrentProcess().ProcessName;
            appName = appName.Replace(" ", "_");

            // Both sets are joined and scanned whole; a character present in both is replaced on
            // the first pass, so the second pass changes nothing.
            var invalidPathChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());

            for (var i = 0; i < invalidPathChars.Length; i++)
            {
                var c = invalidPathChars[i];
                appName = appName.Replace(c.ToString(), "_");
            }
            return appName;
        }

        /// <summary>
        /// Deletes the top-level files in a Tmp folder under the process's current directory, which
        /// is neither ApplicationFolder nor the system temp path. A null pattern matches every
        /// file; otherwise the pattern, such as "*.log", filters them. A missing Tmp folder throws
        /// DirectoryNotFoundException, faulting the returned task.
        /// </summary>
        public async Task EmptyTempFolder(string pattern = null)
        {
            var appPath = Path.Combine(Environment.CurrentDirectory, "Tmp");
            var dirs = pattern == null ? Directory.EnumerateFiles(appPath) : Directory.EnumerateFiles(appPath, pattern);
            foreach (var dir in dirs)
            {
                // Each entry is a full path, and DeleteFile's Path.Combine keeps a rooted path
                // unchanged, so the enumerated file itself is deleted; a failed delete returns
                // false and the loop continues.
                await DeleteFile(dir);
            }
        }

    }
}
