using System;
using System.IO;
using System.Text;                   // StringBuilder
using System.IO.Compression;         // System.IO.Compression.dll
using System.Reflection;             //Assembly
using System.Collections.Generic;    // List
using System.Security.Cryptography;  // Hashing
using ZalviRia.ServiceContracts;      // ILogger

namespace ZalviRia.Mbsip {

    /// <summary>
    /// Stateless file, compression and name helpers. Every method logs exceptions and returns null,
    /// false or an unchanged default instead of throwing, except SaveBytesIntoFileWithUniqueName,
    /// which rethrows.
    /// </summary>
    public static class MbsipUtil {

        /// <summary>
        /// Method to Compress Data using Deflate algorithm
        /// </summary>
        /// <param name="input">Data to compress</param>
        /// <returns>Returns a "copy" Of Compressed Data</returns>
        public static byte[] CompressDataDeflate(byte[] input) {
            byte[] result = null;
            try {
                MemoryStream compressStream = new MemoryStream();
                // leaveOpen is true so that closing the compressor flushes the final deflate block
                // but keeps compressStream readable for ToArray. Reading before Close would give
                // truncated output.
                DeflateStream compressor = new DeflateStream(compressStream, CompressionLevel.Optimal, true);
                compressor.Write(input, 0, input.Length);
                compressor.Close();
                result = compressStream.ToArray();
                compressStream.Close();
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Method to Compress Data using GZIP algorithm
        /// </summary>
        /// <param name="input">Data to Compress</param>
        /// <returns>Returns a "copy" Of Compressed Data</returns>
        public static byte[] CompressDataGZip(byte[] input) {
            byte[] result = null;
            try {
                MemoryStream compressStream = new MemoryStream();
                // GZip uses Fastest while Deflate uses Optimal. DeCompressIfAboveLimit expects the
                // GZip format, so the two cannot be swapped.
                GZipStream compressor = new GZipStream(compressStream, CompressionLevel.Fastest, true);
                compressor.Write(input, 0, input.Length);
                compressor.Close();
                result = compressStream.ToArray();
                compressStream.Close();
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Method to Compress input data IF ABOVE specified treshold size!
        /// </summary>
        /// <param name="InData">Data to compress</param>
        /// <param name="CompressedData">Compressed (or unchanged) output data</param>
        /// <param name="COMPRESS_LIMIT">treshold size from which on data is compressed</param>
        public static void CompressIfAboveLimit(byte[] InData, out byte[] CompressedData, int COMPRESS_LIMIT) {
            CompressedData = null;
            try {
                if (InData != null) {
                    int FileDataSize = InData.Length;
                    // A negative limit turns compression off. The limit is inclusive: with limit
                    // 1000, a 1000-byte input is compressed and a 999-byte one is not. A limit of
                    // 0 compresses everything, including empty input.
                    if (COMPRESS_LIMIT >= 0 && FileDataSize >= COMPRESS_LIMIT) {
                        CompressedData = CompressDataGZip(InData);
                    }
                    else {
                        // Below the limit the same array instance is returned, not a copy.
                        CompressedData = InData;
                    }
                }
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Method to DeCompress input data IF ABOVE specified treshold size!
        /// </summary>
        /// <param name="CompressedData">Data to Decompress</param>
        /// <param name="OriginalFileSIze">Size Of Original file</param>
        /// <param name="OutData">Data DeCompressed output</param>
        /// <param name="COMPRESS_LIMIT">tresshold for decompression what file sizeabove to decompress</param>
        public static void DeCompressIfAboveLimit(byte[] CompressedData, int OriginalFileSIze, out byte[] OutData, int COMPRESS_LIMIT) {
            OutData = null;
            try {
                // The decision uses the original size, not the compressed length, so the receiver
                // must use the same limit and original size the sender used. Otherwise GZip data
                // passes through undecoded, or raw data fails to decompress.
                if (COMPRESS_LIMIT >= 0 && OriginalFileSIze >= COMPRESS_LIMIT) {
                    OutData = DeCompressDataGZip(CompressedData);
                }
                else {
                    OutData = CompressedData;
                }
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Method to DeCompress data using Flate algorithm
        /// </summary>
        /// <param name="input">Data To DeCompress</param>
        /// <returns>Returns "copy" of deccompressed binary data</returns>
        public static byte[] DeCompressDataDeflate(byte[] input) {
            byte[] result = null;
            try {
                MemoryStream originMemStream = new MemoryStream(input);
                DeflateStream deCompressor = new DeflateStream(originMemStream, CompressionMode.Decompress, true);
                MemoryStream deCompressedMemStream = new MemoryStream();

                // ReadStreamIntoMemStream closes the decompressor itself and logs, then
                // rethrows, any failure. Corrupt input therefore yields null.
                ReadStreamIntoMemStream(deCompressor, deCompressedMemStream);

                // Closing again after ReadStreamIntoMemStream has closed it is harmless, because
                // Stream.Close may be called more than once.
                deCompressor.Close();
                originMemStream.Close();
                result = deCompressedMemStream.ToArray();
                deCompressedMemStream.Close();
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Method to DeCompress data using GZIP algorithm
        /// </summary>
        /// <param name="input">Data to be DeCompressed</param>
        /// <returns>Returns "copy" of deccompressed binary data</returns>
        public static byte[] DeCompressDataGZip(byte[] input) {
            byte[] result = null;
            try {
                MemoryStream originMemStream = new MemoryStream(input);
                GZipStream deCompressor = new GZipStream(originMemStream, CompressionMode.Decompress, true);
                MemoryStream deCompressedMemStream = new MemoryStream();

                ReadStreamIntoMemStream(deCompressor, deCompressedMemStream);

                deCompressor.Close();
                originMemStream.Close();
                result = deCompressedMemStream.ToArray();
                deCompressedMemStream.Close();
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Method used internally to read data from a Stream to a MemoryStream
        /// </summary>
        /// <param name="inStream">Stream to read from</param>
        /// <param name="outputStream">MemoryStream to write to</param>
        private static void ReadStreamIntoMemStream(Stream inStream, MemoryStream outputStream) {
            try {
                // Reads in 1 KB chunks until Read returns 0, which is the only end-of-stream
                // signal for a compressed stream.
                byte[] buf = new byte[1024];
                int readLen = 0;
                try {
                    do {
                        readLen = inStream.Read(buf, 0, buf.Length);
                        if (readLen > 0) {
                            outputStream.Write(buf, 0, readLen);
                        }
                    }
                    while (readLen > 0);
                }
                catch (IOException ex) {
                    inStream.Close();
                    // The rethrow is logged by the outer handler below and passed on to the
                    // caller.
                    throw new Exception(ex.ToString());
                }
                inStream.Close();
            }
            catch (Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Method to read all bytes of a given file
        /// </summary>
        /// <param name="FilePathOfFileToSend">Path of the file to read</param>
        /// <param name="fileBytes">Out Binary Data From file read</param>
        /// <returns>Success State</returns>
        public static bool LoadFileIntoBytes(string FilePathOfFileToSend, out byte[] fileBytes) {
            fileBytes = null;
            bool success = false;

            try {
                // A missing file gives false with null bytes, and nothing is logged.
                if (System.IO.File.Exists(FilePathOfFileToSend)) {
                    FileStream fileSource = new FileStream(FilePathOfFileToSend, FileMode.Open, FileAccess.Read);
                    MemoryStream memStreamSource = new MemoryStream();

                    byte[] buf = new byte[4096];
                    int readLen = 0;
                    try {
                        do {
                            readLen = fileSource.Read(buf, 0, buf.Length);
                            if (readLen > 0) {
                                memStreamSource.Write(buf, 0, readLen);
                            }
                        }
                        while (readLen > 0);
                    }
                    catch (IOException ex) {
                        fileSource.Close();
                        success = false;
                        // Rethrown so that the outer catch logs it. fileBytes stays null.
                        throw new Exception(ex.ToString());
                    }

                    fileSource.Close();
                    fileSource = null;
                    fileBytes = memStreamSource.ToArray();
                    memStreamSource.Close();
                    
                    success = true;
                }
            }
            catch (Exception ex) {
                success = false;
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return success;
        }

        /// <summary>
        /// Method used to save Binary Data presumably a File to a File, to a specified location
        /// </summary>
        /// <param name="FilePathAndNameWhereToSave">File path and name where to Save the file</param>
        /// <param name="Data">Binary Data(!) of the file to save!</param>
        public static void SaveBytesIntoFileWithUniqueName(string FilePathAndNameWhereToSave, byte[] Data) {
            try {
                // Null Data writes nothing and does not report it.
                if (Data != null) {
                    //без overwrite на файла с еднакво име, а при нужда само добавя  date time на края на име на файла!
                    //1. Проверка дали такова име на файл съществува вече?
                    if (!System.IO.File.Exists(FilePathAndNameWhereToSave)){   
                        //If Not exist -> Save the file as it is!
                        FileStream WriteData = System.IO.File.Create(FilePathAndNameWhereToSave);
                        WriteData.Write(Data, 0, Data.Length);
                        WriteData.Close();
                    }
                    else {
                        //If Such a name History Already exists -> then rename it by adding a timestamp to its name

                        //2. Създаваме низ със съдържимото на датата и часа(!) с който ще добавим разширение
                        DateTime thisLogTime = DateTime.Now;
                        // The suffix has one-second resolution. A second collision in the same
                        // second overwrites the earlier timestamped file, because File.Create
                        // truncates. Example: a.xml becomes a_2024.01.31-14.05.09.xml.
                        string tmpstamp = string.Format("{0:yyyy.MM.dd-HH.mm.ss}", thisLogTime);

                        //3. Сглобяваме име на файла от компонентите му + разширение и подпапка
                        string dirName = Path.GetDirectoryName(FilePathAndNameWhereToSave);
                        string fileName = Path.GetFileNameWithoutExtension(FilePathAndNameWhereToSave);
                        string fileExtension = Path.GetExtension(FilePathAndNameWhereToSave);

                        string fileName2 = fileName + "_" + tmpstamp + fileExtension;
                        // For a bare file name GetDirectoryName returns an empty string, and
                        // Combine then resolves against the current directory.
                        string fullPath = Path.Combine(dirName, fileName2);

                        //4. Генерираме отделен "уникално" име файл с което се презапазва историята
                        FileStream WriteData = System.IO.File.Create(fullPath);
                        WriteData.Write(Data, 0, Data.Length);
                        WriteData.Close();

                    }
                }
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Convert file name into a download version by specifying appropriate prefix
        /// that file is available for download
        /// </summary>
        /// <param name="sendName">Name of the sent file, whose 9th character is set to 'R' to enable download</param>
        /// <returns>Name of the file for download</returns>
        public static string ConvertSendToReceiveFileName (string sendName) {
            string receiveName = null;
            try {
                StringBuilder sb = new StringBuilder(sendName);
                // Index 8 is the ninth character. Names shorter than 9 characters raise an error
                // that is logged, and the method returns null.
                sb[8] = 'R';
                receiveName = sb.ToString();
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return receiveName;
        }

        /// <summary>
        /// Method used to extract the session id from an mbsip compliant filename 
        /// </summary>
        /// <param name="fileName">fileName mbsip compliant from which to extract the session id</param>
        /// <returns>The first 8 characters of the fileName</returns>
        public static string ExtractSessionIdFromFileName (string fileName) {
            string sessionId = null;
            try {
                if (fileName != null) {
                    // Names shorter than 8 characters raise an error that is logged, and the
                    // method returns null.
                    sessionId = fileName.Substring(0, 8);
                }
            }
            catch(Exception ex) {
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return sessionId;
        }

        /// <summary>
        /// Method allow to read all the files into a list of byte[], each element on the list is contains the contents of a particular file
        /// </summary>
        /// <param name="filenamesInput">List of SEND DATA FILES to LOAD to VERIFY AND SEND to SERVER</param>
        /// <param name="filesBytes">List Of byte arrays, where each element on the list is the complete set of loaded bytes of the file</param>
        /// <returns>Success State</returns>
        public static bool LoadFilesIntoBytes (List<string> filenamesInput, out List<byte[]> filesBytes) {
            bool success = true;
            filesBytes = new List<byte[]>();

            try {
                foreach (string fileName in filenamesInput) {
                    /* Zgeneriranje на масив от данни за статичен бинарник файл*/
                    byte[] fileBytes = null;
                    
                    // Преобразувание(!) Binnary данни Of DATA FILE To be uploaded TRANSPORT BINARY DATA ARRAY
                    bool success1 = LoadFileIntoBytes(fileName, out fileBytes);
                    // Failed files are skipped, so the output list can be shorter than the input
                    // and its indexes no longer match the names. Check the overall result before
                    // pairing them.
                    if (success1) filesBytes.Add(fileBytes);

                    /*успех на операциите по подготовка на данните за изпращане*/
                    success &= success1;
                }

            }
            catch (Exception ex) {
                success = false;
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return success;
        }

        /// <summary>
        /// Method to save a list of downloaded file bytes into a specific directory
        /// </summary>
        /// <param name="listOfFileBytes">List of byte[] Each element on the list contains the contents of a single file to be referenced with its fileName and Saved</param>
        /// <param name="listOfFileNames">List of File Names To Save The the Presumably download data/file bytes into on "current" machine</param>
        /// <returns>Success status of the operation</returns>
        public static bool SaveListOfFileBytesIntoFiles (List<byte[]> listOfFileBytes, List<string> listOfFileNames, string directory) {
            bool success = false;

            try {
                bool allSaved = true;
                // Pairs bytes with names by index. Extra entries in the longer list are ignored
                // without any error being reported.
                for (int i = 0; i < listOfFileBytes.Count && i < listOfFileNames.Count; i++) {
                    string filename = listOfFileNames[i];
                    byte[] fileBytes = listOfFileBytes[i];

                    string targetPath = Path.Combine(directory, filename);
                    // Rejects names such as "..\x" or absolute paths that would land outside the
                    // directory. A rejected name makes the overall result false, but the remaining
                    // files are still saved.
                    if (!IsPathInsideDirectory(directory, targetPath)) {
                        LoggerCS.Logs_Exception("File name is outside of the target directory: " + filename);
                        allSaved = false;
                        continue;
                    }

                    // A write failure inside this call is logged and rethrown; the catch below
                    // then returns false without saving the remaining files.
                    MbsipUtil.SaveBytesIntoFileWithUniqueName(targetPath, fileBytes);
                }
                success = allSaved;
            }
            catch(Exception ex) {
                success = false;
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return success;
        }

        /// <summary>
        /// Checks that a path resolves to a location inside the given directory
        /// </summary>
        private static bool IsPathInsideDirectory(string directory, string path) {
            // A null or empty directory means the current working directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                // The trailing separator stops a sibling prefix from matching. Without it,
                // "C:\out" would accept "C:\outside\f".
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // Case-insensitive, which matches Windows paths.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Method to extract parameters from replay line (string) into a list of strings
        /// </summary>
        /// <param name="rawParameters">string[] Of Unprocessed parameters</param>
        /// <param name="extractedStrings">List of strings from The RAM input</param>
        /// <returns>Success State</returns>
        public static bool ExtractParametersFromReplayIntoList (string[] rawParameters, out List<string> extractedStrings) {
            bool success = false;
            extractedStrings = new List<string>();

            try {
                //skip the first COMMAND TOKEN
                for (int i = 1; i < rawParameters.Length; i++) {
                    string fileNameToAdd = rawParameters[i].Trim();
                    extractedStrings.Add(fileNameToAdd);
                }
                success = true;
            }
            catch (Exception ex) {
                success = false;
                LoggerCS.Logs_Exception(ex.ToString());
            }
            return success;
        }
    }
}
