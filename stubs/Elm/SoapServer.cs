// Stand-in for the ELM salary declaration distributor: its HTTP side. Each ELM version the
// distributor speaks is a class deriving from SoapServer (Elm40Distributor: ELM 4.0,
// Elm30Distributor: ELM 3.0, both through ElmDistributor, which holds what they share); this class
// listens on 127.0.0.1, hands every posted SOAP 1.1 envelope to the version class and sends back its
// answer. A SOAP fault goes back with HTTP status 200 as well: Mono 6.8's HTTP channel turns a 500
// reply into an exception of its own before the client's channel interceptors can read it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Elm.StandIn
{
    public abstract class SoapServer : IDisposable
    {
        public const string NsSoap = "http://schemas.xmlsoap.org/soap/envelope/";

        private HttpListener listener;

        /// <summary>The endpoint URL, set by Start.</summary>
        public string Url { get; private set; }

        /// <summary>The last path segment of the endpoint URL, e.g. "elm40".</summary>
        protected abstract string Path { get; }

        /// <summary>Answers one request envelope.</summary>
        protected abstract XmlDocument Handle(XmlDocument request);

        /// <summary>Listens on 127.0.0.1 at the port given, or at a free one for 0.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/" + Path + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XmlDocument reply;
            try
            {
                var request = new XmlDocument { PreserveWhitespace = true };
                request.Load(context.Request.InputStream);
                reply = Handle(request);
            }
            catch (Exception e)
            {
                reply = Envelope(Fault("Server", e.Message, null));
            }
            var bytes = new UTF8Encoding(false).GetBytes(reply.OuterXml);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>A SOAP 1.1 envelope with an empty header around the body content.</summary>
        public static XmlDocument Envelope(string bodyContent)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml("<s:Envelope xmlns:s=\"" + NsSoap + "\"><s:Header/><s:Body>" + bodyContent + "</s:Body></s:Envelope>");
            return document;
        }

        /// <summary>A SOAP 1.1 fault (code Client or Server) with an optional detail element.</summary>
        public static string Fault(string code, string text, string detail)
        {
            return "<s:Fault xmlns:s=\"" + NsSoap + "\"><faultcode>s:" + code + "</faultcode><faultstring>" + System.Security.SecurityElement.Escape(text) + "</faultstring>"
                + (detail == null ? "" : "<detail>" + detail + "</detail>") + "</s:Fault>";
        }

        public void Dispose()
        {
            if (listener != null) listener.Close();
        }
    }
}
