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
    /// AggregateSendFile against a MESSAGE BOX server played here over TLS on 127.0.0.1: it takes
    /// ELNEWFILE_SAMEPORT with the size, the bytes, then ELCHECK_SENDFILE, and names the file.
    /// </summary>
    public class MbsipManagerTests
    {
        private static byte[] _received;

        private static void Serve(TcpListener listener, X509Certificate2 certificate)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (var tls = new SslStream(client.GetStream()))
            {
                tls.AuthenticateAsServer(certificate);
                string[] command = ReadLine(tls).Split(' ');
                int size = int.Parse(command[1]);
                Write(tls, command[0] == "ELNEWFILE_SAMEPORT" ? "150 START" : "-ERR");
                _received = new byte[size];
                for (int read = 0; read < size;)
                {
                    read += tls.Read(_received, read, size - read);
                }
                Write(tls, "+OK");
                command = ReadLine(tls).Split(' ');
                Write(tls, command[0] == "ELCHECK_SENDFILE" && command[1] == size.ToString() ? "+OK SEND0001.DTA" : "-ERR size");
                ReadLine(tls);
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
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
            IMbsipResults01 result = await mbsip.AggregateSendFile(file);
            await mbsip.DisConnectTcpSsl();
            listener.Stop();

            Assert.True(result.Success);
            Assert.Equal("SEND0001.DTA ", result.FileName);
            Assert.Equal(file, _received);
        }
    }
}
