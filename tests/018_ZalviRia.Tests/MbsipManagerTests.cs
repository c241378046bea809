/*
 * Plays the server on a local TLS socket in a background task and drives MbsipManager through
 * initialize, connect, login, sending one file and receiving one. The server answers each CRLF
 * command line until an empty line ends the session, and any command it does not know gets +OK.
 * The bytes taken by ELNEWFILE_SAMEPORT are kept in the static _received, so the test and the size
 * check in ELCHECK_SENDFILE can compare against them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.Mbsip;
using ZalviRia.ServiceContracts;
using Xunit;

namespace ZalviRia.Tests
{
    /// <summary>
    /// AggregateSendFile and AggregateReceiveMultipleFiles against a MESSAGE BOX server played here
    /// over TLS on 127.0.0.1: it answers the login (compression from 65536 bytes on, so files go in
    /// transport format: 0xEA escaped as 0x5C 0xEA, ended by 0xEA 0xEA), takes ELNEWFILE_SAMEPORT
    /// with the size, the bytes, then ELCHECK_SENDFILE, and names the file; ELGETFILE_SAMEPORT
    /// sends Download, whose last byte is 0xEA.
    /// </summary>
    public class MbsipManagerTests
    {
        private static byte[] _received;
        /// <summary>
        /// Holds a 0x5C that is sent unchanged and a final 0xEA that goes out escaped, so the
        /// client must unescape only a 0x5C that is followed by 0xEA.
        /// </summary>
        private static readonly byte[] Download = { 0x41, 0x5C, 0x42, 0xEA };

        private static void Serve(TcpListener listener, X509Certificate2 certificate)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (var tls = new SslStream(client.GetStream()))
            {
                // The server side of the TLS handshake uses the self-signed test certificate, and
                // the greeting is sent only after it.
                tls.AuthenticateAsServer(certificate);
                Write(tls, "+OK MBS-IP");
                // Reads a command line and splits it on spaces; an empty first word, from an empty
                // line or an ended stream, closes the session.
                for (string[] command; (command = ReadLine(tls).Split(' '))[0].Length > 0;)
                {
                    if (command[0] == "ELNEWFILE_SAMEPORT")
                    {
                        Write(tls, "150 START");
                        var data = new MemoryStream();
                        // Collects bytes up to the first 0xEA and drops the byte after it. This
                        // matches the 0xEA 0xEA end only because the sent test file contains no
                        // 0xEA, so no escapes are undone here.
                        for (int b = tls.ReadByte(); b != 0xEA; b = tls.ReadByte())
                        {
                            data.WriteByte((byte)b);
                        }
                        tls.ReadByte();
                        _received = data.ToArray();
                        Write(tls, "+OK");
                    }
                    else if (command[0] == "ELGETFILE_SAMEPORT")
                    {
                        // The announced size is that of the unescaped file, 4, but seven bytes
                        // follow: 41 5C 42 5C EA, then the end bytes EA EA.
                        Write(tls, "150 " + Download.Length);
                        foreach (byte b in Download)
                        {
                            if (b == 0xEA)
                            {
                                tls.WriteByte(0x5C);
                            }
                            tls.WriteByte(b);
                        }
                        tls.Write(new byte[] { 0xEA, 0xEA }, 0, 2);
                        Write(tls, "+OK");
                    }
                    else if (command[0] == "ELCHECK_SENDFILE")
                    {
                        // Accepts only if the size the client reports equals the number of bytes
                        // received, and then names the file.
                        Write(tls, command[1] == _received.Length.ToString() ? "+OK SEND0001.DTA" : "-ERR size");
                    }
                    else
                    {
                        // The ELCHECKCOMPRESS answer sets the size from which the client uses
                        // transport format, and every other command, including the login, simply
                        // succeeds.
                        Write(tls, command[0] == "ELCHECKCOMPRESS" ? "+OK 65536" : "+OK");
                    }
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            // Stops at LF or at the end of the stream and drops CR, so CRLF and bare LF lines read
            // alike. An ended stream with nothing read gives an empty line.
            for (int b = stream.ReadByte(); b != -1 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        private static void Write(Stream stream, string line)
        {
            // Each reply is ASCII ending in CRLF and is flushed at once, so the client sees every
            // reply line as soon as it is written.
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        [Fact]
        public async Task ASentFileReportsSuccessThroughTheContractType()
        {
            var certificate = new X509Certificate2(TestCertificate.CreatePfx("geheim"), "geheim");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task server = Task.Run(() => Serve(listener, certificate));
            IMbsipManager mbsip = new MbsipManager();
            byte[] file = Encoding.ASCII.GetBytes(":20:REF1\r\n:32A:141224CHF100,\r\n");

            Assert.True(await mbsip.Initialize(false, true, null));
            Assert.True(await mbsip.ConnectTcpSsl("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            Assert.True(await mbsip.AggregateConnectMbsip("RZ1", "demo", "secret"));
            IMbsipResults01 result = await mbsip.AggregateSendFile(file);
            // Cast to MbsipResults04 to read the list of received file bytes.
            var received = (MbsipResults04)await mbsip.AggregateReceiveMultipleFiles(false, "SEND0001", 1, 1);
            await mbsip.DisConnectTcpSsl();
            // The server task is not awaited; its loop ends when the client disconnects, since
            // ReadLine then returns an empty line.
            listener.Stop();

            Assert.True(result.Success);
            Assert.Equal("SEND0001.DTA ", result.FileName);
            Assert.Equal(file, _received);
            Assert.True(received.Success);
            // The client must undo the escaping and drop the end marker to get the original four
            // bytes back.
            Assert.Equal(Download, received.ListOfReceivedFileBytes[0]);
        }
    }
}
