namespace Sellaza.Epayment.Common.Service
{
    using System;
    using System.ServiceModel;
    using Sellaza.Epayment.Common.DataContracts;

    /// <summary>
    /// Base of the WCF services: holds the call's ServiceContext and turns failures into the
    /// standard fault.
    /// </summary>
    public abstract class ServiceBase
    {
        /// <summary>
        /// The constructor WCF uses: a new context with an empty user token and no log.
        /// </summary>
        protected ServiceBase()
            : this(new ServiceContext())
        {
        }

        protected ServiceBase(ServiceContext ctx)
        {
            ServiceContext = ctx;
        }

        public ServiceContext ServiceContext { get; private set; }

        /// <summary>
        /// Logs the exception and builds the fault that carries its message to the client as a
        /// ServiceExceptionDTO. With withInnerExceptions the messages of the inner exceptions
        /// follow, one a line.
        /// </summary>
        protected FaultException<ServiceExceptionDTO> StandardFaultException(Exception ex, bool withInnerExceptions = false)
        {
            if (ServiceContext != null && ServiceContext.Logger != null)
            {
                ServiceContext.Logger.Exception(ex);
            }
            var message = ex.Message;
            for (var inner = ex.InnerException; withInnerExceptions && inner != null; inner = inner.InnerException)
            {
                message += Environment.NewLine + inner.Message;
            }
            return new FaultException<ServiceExceptionDTO>(new ServiceExceptionDTO { Message = message }, message);
        }
    }
}
