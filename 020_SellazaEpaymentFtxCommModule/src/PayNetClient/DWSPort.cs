// The PayNet shipment exchange contract (DWSPort) and its messages, written from DWSPortClient and
// the PayNet handlers in the form svcutil gives a document/literal SOAP service: only the
// operations and members that they use. Each message body member also names its namespace in an
// XmlElement attribute, as Mono's WCF takes it from there and not from MessageBodyMember.
namespace Sellaza.Epayment.Ftx.CommModule.PayNetClient
{
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.sap.com/DXPPShipmentExchange", ConfigurationName = "PayNetClient.DWSPort")]
    public interface DWSPort
    {
        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/getShipmentList", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [FaultContract(typeof(FaultMsg), Action = "http://www.sap.com/DXPPShipmentExchange/getShipmentList", Name = "FaultMsg")]
        getShipmentListResponse getShipmentList(getShipmentListRequest request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/getShipmentList", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<getShipmentListResponse> getShipmentListAsync(getShipmentListRequest request);

        [OperationContract(IsOneWay = true, Action = "http://www.sap.com/DXPPShipmentExchange/confirmShipmentReceipt")]
        [XmlSerializerFormat(SupportFaults = true)]
        void confirmShipmentReceipt(confirmShipmentReceipt request);

        [OperationContract(IsOneWay = true, Action = "http://www.sap.com/DXPPShipmentExchange/confirmShipmentReceipt")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task confirmShipmentReceiptAsync(confirmShipmentReceipt request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/getShipmentContent", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [FaultContract(typeof(FaultMsg), Action = "http://www.sap.com/DXPPShipmentExchange/getShipmentContent", Name = "FaultMsg")]
        getShipmentContentResponse getShipmentContent(getShipmentContentRequest request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/getShipmentContent", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<getShipmentContentResponse> getShipmentContentAsync(getShipmentContentRequest request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/takeShipment", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [FaultContract(typeof(FaultMsg), Action = "http://www.sap.com/DXPPShipmentExchange/takeShipment", Name = "FaultMsg")]
        takeShipmentResponse takeShipment(takeShipmentRequest request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/takeShipment", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<takeShipmentResponse> takeShipmentAsync(takeShipmentRequest request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/ping", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [FaultContract(typeof(FaultMsg), Action = "http://www.sap.com/DXPPShipmentExchange/ping", Name = "FaultMsg")]
        pingResponse ping(pingRequest request);

        [OperationContract(Action = "http://www.sap.com/DXPPShipmentExchange/ping", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        Task<pingResponse> pingAsync(pingRequest request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(Namespace = "http://www.sap.com/DXPPTypes")]
    public class Authorization
    {
        [XmlElement(Order = 0)]
        public string UserName { get; set; }

        [XmlElement(Order = 1)]
        public string Password { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(Namespace = "http://www.sap.com/DXPPTypes")]
    public enum ShipmentState
    {
        ReadyForSending,
        Submitted,
        ArrivedAtDestination
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(Namespace = "http://www.sap.com/DXPPTypes")]
    public class Content
    {
        [XmlText(DataType = "base64Binary")]
        public byte[] Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentListMsgReplyShipment
    {
        [XmlElement(Order = 0)]
        public string ShipmentID { get; set; }

        [XmlElement(Namespace = "http://www.sap.com/DXPPTypes", Order = 1)]
        public DocumentIdentifierType DocumentIdentifier { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentConfirmationMsg
    {
        [XmlElement(Namespace = "http://www.sap.com/DXPPTypes", Order = 0)]
        public Authorization Authorization { get; set; }

        [XmlElement(Order = 1)]
        public string ShipmentID { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentContentMsg
    {
        [XmlElement(Namespace = "http://www.sap.com/DXPPTypes", Order = 0)]
        public Authorization Authorization { get; set; }

        [XmlElement(Order = 1)]
        public string ShipmentID { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentContentMsgReply
    {
        [XmlElement(Namespace = "http://www.sap.com/DXPPTypes", Order = 0)]
        public Content Content { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentDeliveryMsg
    {
        [XmlElement(Namespace = "http://www.sap.com/DXPPTypes", Order = 0)]
        public Authorization Authorization { get; set; }

        [XmlElement(Namespace = "http://www.sap.com/DXPPTypes", Order = 1)]
        public Content Content { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentDeliveryMsgReply
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class PingMsg
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class PingMsgReply
    {
    }

    /// <summary>
    /// Detail of a SOAP fault; ErrorCode carries the service's number (2150 login error, 2300
    /// wrong contract number) as text. The DataContract names are for Mono's WCF, which reads a
    /// fault detail with the DataContractSerializer only.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [XmlType(AnonymousType = true, Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    [System.Runtime.Serialization.DataContract(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
    public class FaultMsg
    {
        [XmlElement(Order = 0)]
        [System.Runtime.Serialization.DataMember(Order = 0)]
        public string ErrorCode { get; set; }

        [XmlElement(Order = 1)]
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string ErrorMessage { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    public class getShipmentListRequest
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentListMsg ShipmentListMsg;
    }

    [MessageContract(IsWrapped = false)]
    public class getShipmentListResponse
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentListMsgReply ShipmentListMsgReply;
    }

    [MessageContract(IsWrapped = false)]
    public class confirmShipmentReceipt
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentConfirmationMsg ShipmentConfirmationMsg;
    }

    [MessageContract(IsWrapped = false)]
    public class getShipmentContentRequest
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentContentMsg ShipmentContentMsg;
    }

    [MessageContract(IsWrapped = false)]
    public class getShipmentContentResponse
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentContentMsgReply ShipmentContentMsgReply;
    }

    [MessageContract(IsWrapped = false)]
    public class takeShipmentRequest
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentDeliveryMsg ShipmentDeliveryMsg;
    }

    [MessageContract(IsWrapped = false)]
    public class takeShipmentResponse
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public ShipmentDeliveryMsgReply ShipmentDeliveryMsgReply;
    }

    [MessageContract(IsWrapped = false)]
    public class pingRequest
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public PingMsg PingMsg;
    }

    [MessageContract(IsWrapped = false)]
    public class pingResponse
    {
        [MessageBodyMember(Namespace = "http://www.sap.com/DXPPShipmentExchange", Order = 0)]
        [XmlElement(Namespace = "http://www.sap.com/DXPPShipmentExchange")]
        public PingMsgReply PingMsgReply;
    }
}
