/*
 * Builds WCF client channels for the wsws_soap_api_v3Port contract. GetProxy runs three steps in
 * order: it picks an HTTP or HTTPS transport from the URI scheme, then assembles a SOAP 1.1 UTF-8
 * custom binding with the response-saving and request-saving interceptors ahead of the transport.
 * Last, it creates a channel factory over that binding. Uri must be set, through a constructor or
 * the Url or Uri property, before GetProxy is called, and the file-saving settings are read at
 * that point.
 */
using System;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using norletra.Util.MessageInterceptor;

namespace talnonix.Util {
    public class ProxyFactory {

        private bool _writeXmlFile = false;
        private Uri _uri;
        /// <summary>
        /// The default name is the temp folder under tordenex and webstamp, plus the day the
        /// factory was created in yyyyMMdd form, so factories made on the same day share one file.
        /// </summary>
        private string _xmlResponseWritePathFilename = Path.Combine(Path.GetTempPath(), "tordenex", "webstamp", "soap_response_") + DateTime.Today.ToString("yyyyMMdd") + ".xml";
        private string _xmlRequestWritePathFilename = Path.Combine(Path.GetTempPath(), "tordenex", "webstamp", "soap_resquest_") + DateTime.Today.ToString("yyyyMMdd") + ".xml";

        public string XmlResponseWritePathFilename {
            get { return _xmlResponseWritePathFilename; }
            set { _xmlResponseWritePathFilename = value; }
        }

        public string XmlRequestWritePathFilename {
            get { return _xmlRequestWritePathFilename; }
            set { _xmlRequestWritePathFilename = value; }
        }

        public bool WriteXmlFile {
            get { return _writeXmlFile; }
            set { _writeXmlFile = value; }
        }

        public Uri Uri {
            get { return _uri; }
            set { _uri = value; }
        }

        public string Url {
            get { return Uri.ToString(); }
            set { Uri = new Uri(value); }
        }

        private CustomBinding _cb = new CustomBinding();
        private HttpTransportBindingElement transport;
        private ChannelFactory<talnonix.PostWebstamp.wsws_soap_api_v3Port> factory;

        public ProxyFactory() { }

        public ProxyFactory(string url) {
            Url = url;
        }

        /// <summary>
        /// Each call rebuilds the transport, the binding and the factory, so changes to Uri or to
        /// the saving settings take effect on the next proxy.
        /// </summary>
        public talnonix.PostWebstamp.wsws_soap_api_v3Port GetProxy() {
            LoadTransport();
            LoadBinding();
            LoadChannelFactory();
            return factory.CreateChannel(new EndpointAddress(Uri));
        }

        private void LoadTransport() {
            if (_uri.Scheme.Equals("http")) {
                transport = new HttpTransportBindingElement();
            } else {
                if (_uri.Scheme.Equals("https")) {
                    transport = new HttpsTransportBindingElement();
                } else {
                    if (transport == null) {
                        throw new System.ArgumentException("Invalid URI specified");
                    }
                }
            }
            // 524288 bytes is 512 KiB, the largest reply this transport accepts.
            transport.MaxReceivedMessageSize = 524288;
            transport.KeepAliveEnabled = true;
        }

        private void LoadBinding() {
            // Cleared first so that repeated GetProxy calls do not stack duplicate elements onto
            // the shared binding.
            _cb.Elements.Clear();
            _cb.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8));

            SaveResponseInterceptor saveResponseInterceptor = new SaveResponseInterceptor(WriteXmlFile, XmlResponseWritePathFilename);
            InterceptingBindingElement interceptingResponseBinder = new InterceptingBindingElement(saveResponseInterceptor);
            _cb.Elements.Add(interceptingResponseBinder);

            SaveRequestInterceptor saveRequestInterceptor = new SaveRequestInterceptor(WriteXmlFile, XmlRequestWritePathFilename);
            InterceptingBindingElement interceptingRequestBinder = new InterceptingBindingElement(saveRequestInterceptor);
            _cb.Elements.Add(interceptingRequestBinder);
            // The transport goes last, because a custom binding requires its transport element at
            // the bottom of the stack.
            _cb.Elements.Add(transport);
        }

        private void LoadChannelFactory() {
            factory = new ChannelFactory<talnonix.PostWebstamp.wsws_soap_api_v3Port>(_cb);
        }

    }
}
