namespace Sellaza.Epayment.Ftx.CommModule.PayNetClient
{
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sap.com/DXPPTypes")]
    public class DocumentIdentifierType : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string nameField;
        
        private string typeField;
        
        private string formatField;
        
        private string versionField;
        
        private string extensionField;
        
        private string categoryField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("Name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
                this.RaisePropertyChanged("Type");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
                this.RaisePropertyChanged("Format");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
                this.RaisePropertyChanged("Version");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string Extension {
            get {
                return this.extensionField;
            }
            set {
                this.extensionField = value;
                this.RaisePropertyChanged("Extension");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
                this.RaisePropertyChanged("Category");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.PayNetClient
{
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentListMsg : object, System.ComponentModel.INotifyPropertyChanged {
        
        private Authorization authorizationField;
        
        private System.DateTime fromDateField;
        
        private bool fromDateFieldSpecified;
        
        private System.DateTime toDateField;
        
        private bool toDateFieldSpecified;
        
        private DocumentIdentifierType documentIdentifierField;
        
        private ShipmentState[] shipmentStatesField;
        
        private int fromShipmentPriorityField;
        
        private bool fromShipmentPriorityFieldSpecified;
        
        private int toShipmentPriorityField;
        
        private bool toShipmentPriorityFieldSpecified;
        
        private uint fromEntryField;
        
        private uint maxEntriesField;
        
        public ShipmentListMsg() {
            this.fromEntryField = ((uint)(1));
            this.maxEntriesField = ((uint)(100));
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.sap.com/DXPPTypes", Order=0)]
        public Authorization Authorization {
            get {
                return this.authorizationField;
            }
            set {
                this.authorizationField = value;
                this.RaisePropertyChanged("Authorization");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime FromDate {
            get {
                return this.fromDateField;
            }
            set {
                this.fromDateField = value;
                this.RaisePropertyChanged("FromDate");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FromDateSpecified {
            get {
                return this.fromDateFieldSpecified;
            }
            set {
                this.fromDateFieldSpecified = value;
                this.RaisePropertyChanged("FromDateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public System.DateTime ToDate {
            get {
                return this.toDateField;
            }
            set {
                this.toDateField = value;
                this.RaisePropertyChanged("ToDate");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToDateSpecified {
            get {
                return this.toDateFieldSpecified;
            }
            set {
                this.toDateFieldSpecified = value;
                this.RaisePropertyChanged("ToDateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.sap.com/DXPPTypes", Order=3)]
        public DocumentIdentifierType DocumentIdentifier {
            get {
                return this.documentIdentifierField;
            }
            set {
                this.documentIdentifierField = value;
                this.RaisePropertyChanged("DocumentIdentifier");
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ShipmentState", Namespace="http://www.sap.com/DXPPTypes", IsNullable=false)]
        public ShipmentState[] ShipmentStates {
            get {
                return this.shipmentStatesField;
            }
            set {
                this.shipmentStatesField = value;
                this.RaisePropertyChanged("ShipmentStates");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int FromShipmentPriority {
            get {
                return this.fromShipmentPriorityField;
            }
            set {
                this.fromShipmentPriorityField = value;
                this.RaisePropertyChanged("FromShipmentPriority");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FromShipmentPrioritySpecified {
            get {
                return this.fromShipmentPriorityFieldSpecified;
            }
            set {
                this.fromShipmentPriorityFieldSpecified = value;
                this.RaisePropertyChanged("FromShipmentPrioritySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int ToShipmentPriority {
            get {
                return this.toShipmentPriorityField;
            }
            set {
                this.toShipmentPriorityField = value;
                this.RaisePropertyChanged("ToShipmentPriority");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ToShipmentPrioritySpecified {
            get {
                return this.toShipmentPriorityFieldSpecified;
            }
            set {
                this.toShipmentPriorityFieldSpecified = value;
                this.RaisePropertyChanged("ToShipmentPrioritySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "1")]
        public uint fromEntry {
            get {
                return this.fromEntryField;
            }
            set {
                this.fromEntryField = value;
                this.RaisePropertyChanged("fromEntry");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(uint), "100")]
        public uint maxEntries {
            get {
                return this.maxEntriesField;
            }
            set {
                this.maxEntriesField = value;
                this.RaisePropertyChanged("maxEntries");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.PayNetClient
{
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34230")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sap.com/DXPPShipmentExchange")]
    public class ShipmentListMsgReply : object, System.ComponentModel.INotifyPropertyChanged {
        
        private ShipmentListMsgReplyShipment[] shipmentField;
        
        private uint entriesFoundField;
        
        [System.Xml.Serialization.XmlElementAttribute("Shipment", Order=0)]
        public ShipmentListMsgReplyShipment[] Shipment {
            get {
                return this.shipmentField;
            }
            set {
                this.shipmentField = value;
                this.RaisePropertyChanged("Shipment");
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint entriesFound {
            get {
                return this.entriesFoundField;
            }
            set {
                this.entriesFoundField = value;
                this.RaisePropertyChanged("entriesFound");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
