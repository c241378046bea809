/*
 * Interceptor that, on receive, writes a copy of the incoming message to a file when logging is on
 * and a file name is set, leaving an equivalent message in the pipeline.
 */
using norletra.Util.MessageInterceptor;
using System.ServiceModel.Channels;
using System;
using System.Xml;
using System.Diagnostics;

namespace talnonix.Util
{
    class SaveResponseInterceptor : ChannelMessageInterceptor
    {
        private readonly bool _logMessages;
        private readonly string _responseFilename;

        public SaveResponseInterceptor(bool LogMessages, string ResponseFilename)
        {
            _logMessages = LogMessages;
            _responseFilename = ResponseFilename;
        }

        [DebuggerNonUserCode]
        public override void OnReceive(ref Message message)
        {
            Console.WriteLine("SaveResponseInterceptor OnReceive");
            SaveMessage(ref message, _responseFilename);
        }

        private void SaveMessage(ref Message message, string filename)
        {
            // Interception du flux de la requête http pour en faire une copie
            if (_logMessages && !string.IsNullOrEmpty(filename))
            {
                // A message can be read only once, so it is buffered (up to int.MaxValue bytes)
                // and two fresh messages are made: one goes back through ref and the other is
                // written to the file.
                var buffer = message.CreateBufferedCopy(int.MaxValue);
                message = buffer.CreateMessage();

                var copy = buffer.CreateMessage();
                var writer = new XmlTextWriter(filename, null);
                copy.WriteMessage(writer);
                writer.Close();
            }
        }

        public override ChannelMessageInterceptor Clone()
        {
            // The clone keeps both settings.
            return new SaveResponseInterceptor(_logMessages, _responseFilename);
        }
    }
}
