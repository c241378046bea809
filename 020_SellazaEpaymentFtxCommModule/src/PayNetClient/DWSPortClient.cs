namespace Sellaza.Epayment.Ftx.CommModule.PayNetClient
{
    using System.ServiceModel;
    using System.Threading.Tasks;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DWSPortClient : ClientBase<DWSPort>, DWSPort
    {
        public DWSPortClient()
        {
            
        }
        
        public DWSPortClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }
        
        public DWSPortClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public DWSPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public DWSPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getShipmentListResponse DWSPort.getShipmentList(getShipmentListRequest request)
        {
            return base.Channel.getShipmentList(request);
        }
        
        public ShipmentListMsgReply getShipmentList(ShipmentListMsg ShipmentListMsg)
        {
            getShipmentListRequest inValue = new getShipmentListRequest();
            inValue.ShipmentListMsg = ShipmentListMsg;
            getShipmentListResponse retVal = ((DWSPort)(this)).getShipmentList(inValue);
            return retVal.ShipmentListMsgReply;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<getShipmentListResponse> DWSPort.getShipmentListAsync(getShipmentListRequest request)
        {
            // Mono's WCF client returns a null Task for Task-returning operations; the synchronous one runs instead.
            return Task.Run(() => base.Channel.getShipmentList(request));
        }
        
        public Task<getShipmentListResponse> getShipmentListAsync(ShipmentListMsg ShipmentListMsg)
        {
            getShipmentListRequest inValue = new getShipmentListRequest();
            inValue.ShipmentListMsg = ShipmentListMsg;
            return ((DWSPort)(this)).getShipmentListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void DWSPort.confirmShipmentReceipt(confirmShipmentReceipt request)
        {
            base.Channel.confirmShipmentReceipt(request);
        }
        
        public void confirmShipmentReceipt(ShipmentConfirmationMsg ShipmentConfirmationMsg)
        {
            confirmShipmentReceipt inValue = new confirmShipmentReceipt();
            inValue.ShipmentConfirmationMsg = ShipmentConfirmationMsg;
            ((DWSPort)(this)).confirmShipmentReceipt(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task DWSPort.confirmShipmentReceiptAsync(confirmShipmentReceipt request)
        {
            return Task.Run(() => base.Channel.confirmShipmentReceipt(request));
        }
        
        public Task confirmShipmentReceiptAsync(ShipmentConfirmationMsg ShipmentConfirmationMsg)
        {
            confirmShipmentReceipt inValue = new confirmShipmentReceipt();
            inValue.ShipmentConfirmationMsg = ShipmentConfirmationMsg;
            return ((DWSPort)(this)).confirmShipmentReceiptAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getShipmentContentResponse DWSPort.getShipmentContent(getShipmentContentRequest request)
        {
            return base.Channel.getShipmentContent(request);
        }
        
        public ShipmentContentMsgReply getShipmentContent(ShipmentContentMsg ShipmentContentMsg)
        {
            getShipmentContentRequest inValue = new getShipmentContentRequest();
            inValue.ShipmentContentMsg = ShipmentContentMsg;
            getShipmentContentResponse retVal = ((DWSPort)(this)).getShipmentContent(inValue);
            return retVal.ShipmentContentMsgReply;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<getShipmentContentResponse> DWSPort.getShipmentContentAsync(getShipmentContentRequest request)
        {
            // Mono's WCF client returns a null Task for Task-returning operations; the synchronous one runs instead.
            return Task.Run(() => base.Channel.getShipmentContent(request));
        }
        
        public Task<getShipmentContentResponse> getShipmentContentAsync(ShipmentContentMsg ShipmentContentMsg)
        {
            getShipmentContentRequest inValue = new getShipmentContentRequest();
            inValue.ShipmentContentMsg = ShipmentContentMsg;
            return ((DWSPort)(this)).getShipmentContentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        takeShipmentResponse DWSPort.takeShipment(takeShipmentRequest request)
        {
            return base.Channel.takeShipment(request);
        }
        
        public ShipmentDeliveryMsgReply takeShipment(ShipmentDeliveryMsg ShipmentDeliveryMsg)
        {
            takeShipmentRequest inValue = new takeShipmentRequest();
            inValue.ShipmentDeliveryMsg = ShipmentDeliveryMsg;
            takeShipmentResponse retVal = ((DWSPort)(this)).takeShipment(inValue);
            return retVal.ShipmentDeliveryMsgReply;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<takeShipmentResponse> DWSPort.takeShipmentAsync(takeShipmentRequest request)
        {
            // Mono's WCF client returns a null Task for Task-returning operations; the synchronous one runs instead.
            return Task.Run(() => base.Channel.takeShipment(request));
        }
        
        public Task<takeShipmentResponse> takeShipmentAsync(ShipmentDeliveryMsg ShipmentDeliveryMsg)
        {
            takeShipmentRequest inValue = new takeShipmentRequest();
            inValue.ShipmentDeliveryMsg = ShipmentDeliveryMsg;
            return ((DWSPort)(this)).takeShipmentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        pingResponse DWSPort.ping(pingRequest request)
        {
            return base.Channel.ping(request);
        }
        
        public PingMsgReply ping(PingMsg PingMsg)
        {
            pingRequest inValue = new pingRequest();
            inValue.PingMsg = PingMsg;
            pingResponse retVal = ((DWSPort)(this)).ping(inValue);
            return retVal.PingMsgReply;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Task<pingResponse> DWSPort.pingAsync(pingRequest request)
        {
            return base.Channel.pingAsync(request);
        }
        
        public Task<pingResponse> pingAsync(PingMsg PingMsg)
        {
            pingRequest inValue = new pingRequest();
            inValue.PingMsg = PingMsg;
            return ((DWSPort)(this)).pingAsync(inValue);
        }
    }
}
