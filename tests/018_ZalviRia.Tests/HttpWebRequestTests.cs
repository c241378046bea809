/*
 * Every test drives XHttpWebRequest against a loopback HttpListener whose reply echoes the
 * request's method, query and body, so the assertions read back what the client really sent. The
 * constructor finds a free port and starts the listener and a background serving loop. Dispose
 * closes the listener, which ends that loop, and _status sets the code of every later reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts.Data;
using Xunit;

namespace ZalviRia.Tests
{
    /// <summary>
    /// XHttpWebRequest against an HttpListener on 127.0.0.1 that answers with the method, the
    /// query and the body it got.
    /// </summary>
    public class HttpWebRequestTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private HttpStatusCode _status = HttpStatusCode.OK;

        public HttpWebRequestTests()
        {
            // Port 0 lets the system choose a free port, which is read back and then released so
            // the listener's prefix can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = string.Format("http://127.0.0.1:{0}/bank/", port);
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // Serve blocks in GetContext, so it runs on a pool thread and the constructor can
            // return.
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Closing the listener in Dispose makes GetContext throw, which ends the loop.
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // Example: a POST to …/upload with body x gives "POST  [x]", with two spaces
                // because the query is empty; a GET of …/statement?id=7 gives "GET ?id=7 []".
                byte[] answer = Encoding.UTF8.GetBytes(string.Format("{0} {1} [{2}]", context.Request.HttpMethod, context.Request.Url.Query, body));
                // Read per request, so setting _status changes only the replies sent after it.
                context.Response.StatusCode = (int)_status;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private XHttpWebRequestPar Request(HttpMethod method, string url, string message)
        {
            return new XHttpWebRequestPar
            {
                Method = method,
                Url = url,
                ContentType = "text/xml; charset=UTF-8",
                Message = message,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8
            };
        }

        [Fact]
        public async Task PostSendsTheMessageAndGetSendsTheQuery()
        {
            var http = new XHttpWebRequest();

            XHttpWebResponse posted = await http.Post(Request(HttpMethod.POST, _url + "upload", "<ofx>Zahlung ä</ofx>"));
            Assert.Equal("POST  [<ofx>Zahlung ä</ofx>]", posted.XmlData);
            Assert.Equal(HttpStatusCode.OK, posted.StatusCode);
            // The listener never redirects, so RedirectUrl is expected to be the requested URL.
            Assert.Equal(_url + "upload", posted.RedirectUrl);

            XHttpWebResponse got = await http.Get(Request(HttpMethod.Post, _url + "statement?id=7", null));
            Assert.Equal("GET ?id=7 []", got.XmlData);
        }

        [Fact]
        public void TheBlockingPostSendsTheTextAsUtf8()
        {
            var uri = new Uri(_url);
            // This overload takes scheme, host, port and path separately and hands the reply back
            // through the out parameter; the ü checks UTF-8 in both directions.
            new XHttpWebRequest().Post("http", uri.Host, uri.Port, uri.AbsolutePath + "upload", "<Name>Zürich</Name>", out string posted);
            Assert.Equal("POST  [<Name>Zürich</Name>]", posted);
        }

        [Fact]
        public async Task PostWithCustomHttpCodesReturnsTheErrorAnswerWherePostThrows()
        {
            _status = HttpStatusCode.Forbidden;
            var http = new XHttpWebRequest();

            XHttpWebResponse answer = await http.PostWithCustomHttpCodes(Request(HttpMethod.Post, _url + "login", "user=1"));
            Assert.Equal(HttpStatusCode.Forbidden, answer.StatusCode);
            Assert.Equal("POST  [user=1]", answer.XmlData);

            // Under the same 403, Post raises WebException where PostWithCustomHttpCodes returned
            // the answer.
            await Assert.ThrowsAsync<WebException>(() => http.Post(Request(HttpMethod.Post, _url + "login", "user=1")));

            // No server at all: Get's answer is empty (no data, no status).
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closed = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Nothing listens on the released port, so the connection fails; Get is expected to
            // return an answer with status 0 and null data instead of throwing.
            XHttpWebResponse none = await http.Get(Request(HttpMethod.Post, string.Format("http://127.0.0.1:{0}/statement", closed), null));
            Assert.Equal((HttpStatusCode)0, none.StatusCode);
            Assert.Null(none.XmlData);
        }
    }
}
