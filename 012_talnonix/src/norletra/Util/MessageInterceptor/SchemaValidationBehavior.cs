/*
 * Endpoint behavior that, when enabled, adds a schema-validation message inspector to the client
 * runtime and to the dispatcher runtime, passing on the validation handler given at construction.
 * When disabled it adds nothing, and it leaves binding parameters and endpoint checks untouched.
 */
namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.Xml.Schema;

    public class SchemaValidationBehavior : IEndpointBehavior
    {
        private readonly Boolean _enabled;
        private readonly ValidationEventHandler _handler;

        public SchemaValidationBehavior(Boolean enabled, ValidationEventHandler handler)
        {
            _enabled = enabled;
            _handler = handler;
        }

        public void AddBindingParameters(ServiceEndpoint serviceEndpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // With enabled false the client keeps its existing inspectors unchanged.
            if (!_enabled)
                return;

            SchemaValidation.SchemaValidationMessageInspector messageInspector = new SchemaValidation.SchemaValidationMessageInspector(_handler);
            clientRuntime.MessageInspectors.Add(messageInspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            if (!_enabled)
                return;

            // The service side gets its own inspector instance, separate from the client one.
            SchemaValidation.SchemaValidationMessageInspector messageInspector = new SchemaValidation.SchemaValidationMessageInspector(_handler);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(messageInspector);
        }

        /// <summary>
        /// Empty: the behavior places no checks on the endpoint.
        /// </summary>
        public void Validate(ServiceEndpoint serviceEndpoint)
        {
        }
    }
}
