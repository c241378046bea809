/*
 * Saves each outgoing SOAP message to a file when logging is on, then hands WCF a fresh copy,
 * because writing a Message out consumes it.
 */
using System;
using System.Diagnostics;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using System.IO;
using norletra.Util.MessageInterceptor;

namespace talnonix.Util {
    class SaveRequestInterceptor : norletra.Util.MessageInterceptor.ChannelMessageInterceptor {

        private readonly bool _logMessage;
        private readonly string _requestFilename;

        public SaveRequestInterceptor(bool logMessage, string RequestFilename) {
            _logMessage = logMessage;
            _requestFilename = RequestFilename;
        }

        [DebuggerNonUserCode]
        public override void OnSend(ref Message message) {
            Console.WriteLine("SaveRequestInterceptor OnSend");
            SaveMessage(ref message, _requestFilename);
        }

        [DebuggerNonUserCode]
        private void SaveMessage(ref Message message, string filename) {
            // When logging is off or no filename is given, nothing happens and the message passes
            // through untouched.
            if (_logMessage && !string.IsNullOrEmpty(filename)) {
                MemoryStream ms = new MemoryStream();
                XmlTextWriter xw = new XmlTextWriter(ms, Encoding.UTF8);
                message.WriteMessage(xw);
                xw.Flush();
                // Rewinding lets the reader below parse the buffer from the start; WriteTo copies
                // the whole buffer regardless of position.
                ms.Position = 0;

                // FileMode.Create truncates the file, so each request replaces its previous
                // contents.
                FileStream fs = new FileStream(filename, FileMode.Create);
                ms.WriteTo(fs);
                fs.Flush();
                fs.Close();

                XmlTextReader xr = new XmlTextReader(ms);
                Message msg = Message.CreateMessage(xr, int.MaxValue, message.Version);
                // Replacing the ref argument passes the rebuilt message on in place of the
                // consumed original.
                message = msg;
            }

        }

        public override ChannelMessageInterceptor Clone() {
            return new SaveRequestInterceptor(_logMessage, _requestFilename);
        }

    }
}
