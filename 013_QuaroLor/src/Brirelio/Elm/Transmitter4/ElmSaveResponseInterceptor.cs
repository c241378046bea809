/*
 * Writes each incoming message to a response file when logging is enabled and a file name is set,
 * leaving outgoing messages alone. The message is buffered so that one copy is written to disk and
 * another replaces the original for the rest of the channel.
 */
using System;
using System.Xml;
using System.ServiceModel.Channels;
using norletra.Util.MessageInterceptor;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
    public class ElmSaveResponseInterceptor : ChannelMessageInterceptor
    {
        private readonly bool LogMessages;

        private readonly string ResponseFilename;

        public ElmSaveResponseInterceptor(bool LogMessages, string ResponseFilename)
        {
            this.LogMessages = LogMessages;
            // The file name is passed through ElmUtils.GetUniqueFileName once, at construction.
            // Clone passes the already-processed name, which then goes through GetUniqueFileName
            // again.
            this.ResponseFilename = ElmUtils.GetUniqueFileName(ResponseFilename);
        }

        public override void OnReceive(ref Message message)
        {
            Console.WriteLine("ElmSaveResponseInterceptor OnReceive");
            SaveMessage(ref message, ResponseFilename);
        }

        private void SaveMessage(ref Message message, string filename)
        {
            if (LogMessages && !string.IsNullOrEmpty(filename))
            {
                // A Message can be read only once, so a buffered copy yields two messages: one
                // handed back through ref and one to write. The buffer is capped at int.MaxValue
                // bytes.
                var buffer = message.CreateBufferedCopy(int.MaxValue);
                message = buffer.CreateMessage();
                var temp = buffer.CreateMessage();
                // A null encoding makes XmlTextWriter write UTF-8. The file is created or
                // overwritten at the given path.
                var writer = new XmlTextWriter(filename, null);
                temp.WriteMessage(writer);
                writer.Close();
            }
        }

        public override ChannelMessageInterceptor Clone()
        {
            return new ElmSaveResponseInterceptor(LogMessages, ResponseFilename);
        }
    }
}
