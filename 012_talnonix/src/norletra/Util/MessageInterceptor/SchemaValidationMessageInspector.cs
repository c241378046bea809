/*
 * Message inspector that runs on the client before sending and after receiving, and on the service
 * after receiving and before replying. Each time it reads the message body into an XmlDocument and
 * swaps in a rebuilt message carrying the same headers and properties. On the service side, a
 * FaultException raised while doing so becomes a FaultException<string> for requests and a fault
 * message for replies.
 */
namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel.Description;


    public class SchemaValidation
    {
        internal class SchemaValidationMessageInspector : IClientMessageInspector, IDispatchMessageInspector
        {
            private readonly ValidationEventHandler _handler;

            public SchemaValidationMessageInspector(ValidationEventHandler _handler)
            {
                this._handler = _handler;
            }

            void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
            {
                validateMessage(ref reply);
            }

            object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                validateMessage(ref request);
                return null;
            }

            object IDispatchMessageInspector.AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                try
                {
                    validateMessage(ref request);
                }
                catch (FaultException e)
                {
                    // Only the text of the original fault is kept; its code and detail are not
                    // passed on.
                    throw new FaultException<string>(e.Message);
                }
                return null;
            }

            void IDispatchMessageInspector.BeforeSendReply(ref Message reply, object correlationState)
            {
                try
                {
                    validateMessage(ref reply);
                }
                catch (FaultException)
                {
                    // The reply is replaced by a fault message that keeps the reply's version and
                    // action header.
                    reply = Message.CreateMessage(reply.Version, new FaultException("validation error in reply message").CreateMessageFault(), reply.Headers.Action);

                }
            }

            /// <summary>
            /// A Message body can be read only once, so after loading it here the original is
            /// closed and the ref argument is set to a fresh message built from the loaded document
            /// element.
            /// </summary>
            private void validateMessage(ref Message message)
            {
                XmlDocument bodyReader = new XmlDocument();

                bodyReader.Load(message.GetReaderAtBodyContents());
               
                Message copy = Message.CreateMessage(message.Version, null, new XmlNodeReader(bodyReader.DocumentElement));
                
                copy.Headers.CopyHeadersFrom(message);

                foreach (string s in message.Properties.Keys)
                    copy.Properties.Add(s, message.Properties[s]);

                message.Close();

                message = copy;
            }
        }
    }
}
