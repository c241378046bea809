// Stand-in for the WSE 3.0 client base class (Microsoft.Web.Services3), which no package registry
// serves: a SoapHttpClientProtocol whose requests and responses go through the pipeline of its
// policy. The serialized request is read into a SoapEnvelope, the output filters of the policy's
// assertions run over it in the order the assertions were added, and the result is posted; the
// response (a fault too) is read into a SoapEnvelope, the input filters run over it in the same
// order, and SoapHttpClientProtocol reads the result. An exception of an input filter comes out
// as a ResponseProcessingException around it; the WS-Security header is taken out of the response
// once the filters have run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services3.Design;

namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private Pipeline pipeline = new Pipeline(null);

        public Pipeline Pipeline
        {
            get { return pipeline; }
        }

        public void SetPolicy(Policy policy)
        {
            pipeline = new Pipeline(policy);
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            return new SoapWebRequest(base.GetWebRequest(uri), pipeline);
        }
    }

    /// <summary>
    /// The client filters of a policy's assertions, created once when the policy is set.
    /// </summary>
    public class Pipeline
    {
        private readonly List<SoapFilter> output = new List<SoapFilter>();
        private readonly List<SoapFilter> input = new List<SoapFilter>();

        internal Pipeline(Policy policy)
        {
            if (policy == null)
                return;
            foreach (PolicyAssertion assertion in policy.Assertions)
            {
                SoapFilter filter = assertion.CreateClientOutputFilter(new FilterCreationContext());
                if (filter != null)
                    output.Add(filter);
                filter = assertion.CreateClientInputFilter(new FilterCreationContext());
                if (filter != null)
                    input.Add(filter);
            }
        }

        public void ProcessOutputMessage(SoapEnvelope envelope)
        {
            Run(output, envelope);
        }

        public void ProcessInputMessage(SoapEnvelope envelope)
        {
            Run(input, envelope);
        }

        private static void Run(List<SoapFilter> filters, SoapEnvelope envelope)
        {
            foreach (SoapFilter filter in filters)
                if (filter.ProcessMessage(envelope) == SoapFilterResult.Terminate)
                    break;
            envelope.Processed = true;
        }

        internal static byte[] Bytes(XmlDocument document)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                document.Save(writer);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Keeps what SoapHttpClientProtocol writes and sends it, through the pipeline, when the
    /// response is asked for; everything else goes to the HTTP request it wraps.
    /// </summary>
    internal class SoapWebRequest : WebRequest
    {
        private readonly WebRequest inner;
        private readonly Pipeline pipeline;
        private readonly MemoryStream written = new MemoryStream();

        public SoapWebRequest(WebRequest inner, Pipeline pipeline)
        {
            this.inner = inner;
            this.pipeline = pipeline;
        }

        public override string Method { get { return inner.Method; } set { inner.Method = value; } }
        public override string ContentType { get { return inner.ContentType; } set { inner.ContentType = value; } }
        public override long ContentLength { get { return inner.ContentLength; } set { } }
        public override WebHeaderCollection Headers { get { return inner.Headers; } set { inner.Headers = value; } }
        public override int Timeout { get { return inner.Timeout; } set { inner.Timeout = value; } }
        public override ICredentials Credentials { get { return inner.Credentials; } set { inner.Credentials = value; } }
        public override bool UseDefaultCredentials { get { return inner.UseDefaultCredentials; } set { inner.UseDefaultCredentials = value; } }
        public override IWebProxy Proxy { get { return inner.Proxy; } set { inner.Proxy = value; } }
        public override bool PreAuthenticate { get { return inner.PreAuthenticate; } set { inner.PreAuthenticate = value; } }
        public override string ConnectionGroupName { get { return inner.ConnectionGroupName; } set { inner.ConnectionGroupName = value; } }
        public override Uri RequestUri { get { return inner.RequestUri; } }

        public override Stream GetRequestStream()
        {
            return written;
        }

        public override void Abort()
        {
            inner.Abort();
        }

        public override WebResponse GetResponse()
        {
            SoapEnvelope request = new SoapEnvelope();
            request.Load(new MemoryStream(written.ToArray()));
            pipeline.ProcessOutputMessage(request);
            byte[] data = Pipeline.Bytes(request);
            inner.ContentLength = data.Length;
            using (Stream stream = inner.GetRequestStream())
                stream.Write(data, 0, data.Length);

            WebResponse response;
            try
            {
                response = inner.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response == null)
                    throw;
                response = e.Response;
            }
            MemoryStream received = new MemoryStream();
            using (Stream stream = response.GetResponseStream())
                stream.CopyTo(received);
            byte[] answer = received.ToArray();
            if (answer.Length > 0 && response.ContentType != null && response.ContentType.Contains("xml"))
            {
                SoapEnvelope reply = new SoapEnvelope();
                reply.Load(new MemoryStream(answer));
                try
                {
                    pipeline.ProcessInputMessage(reply);
                }
                catch (Exception e)
                {
                    throw new ResponseProcessingException(e.Message, e, reply);
                }
                // The WS-Security headers are the pipeline's: SoapHttpClientProtocol would refuse
                // them as not understood.
                XmlElement security;
                while ((security = Security.Security.Find(reply, "")) != null)
                    security.ParentNode.RemoveChild(security);
                answer = Pipeline.Bytes(reply);
            }
            return new SoapWebResponse(response, answer);
        }
    }

    /// <summary>
    /// The response after the input pipeline: the headers of the HTTP response, the body as the
    /// filters left it.
    /// </summary>
    internal class SoapWebResponse : WebResponse
    {
        private readonly WebResponse inner;
        private readonly byte[] body;

        public SoapWebResponse(WebResponse inner, byte[] body)
        {
            this.inner = inner;
            this.body = body;
        }

        public override string ContentType { get { return inner.ContentType; } set { } }
        public override long ContentLength { get { return body.Length; } set { } }
        public override WebHeaderCollection Headers { get { return inner.Headers; } }
        public override Uri ResponseUri { get { return inner.ResponseUri; } }

        public override Stream GetResponseStream()
        {
            return new MemoryStream(body);
        }

        public override void Close()
        {
            inner.Close();
        }
    }
}
