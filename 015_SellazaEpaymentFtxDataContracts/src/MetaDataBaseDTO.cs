/*
 * Base class for one described field: its property name, label, read-only, optional and system
 * flags, validation message, list of names it depends on, and info text. Subclasses add a typed
 * value and override Clone to return their own type. Their CopyTo overloads call this CopyTo first
 * for the shared members. Accept is the visitor entry point: here it calls HandleBase, and each
 * subclass overrides it to call the handler for its own type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{ 
    [DataContract]
    public class MetaDataBaseDTO : DataContractBase
    {
        private string propertyName;
        private string label;
        private bool isReadOnly;
        private bool isOptional;
        private bool isSystem;
        private string validationError;
        /// <summary>
        /// The setter compares references only, so adding or removing entries in the existing list
        /// raises no notification.
        /// </summary>
        private List<string> dependsOn;
        private string infoText;

        [DataMember]            
        public string PropertyName 
        {
            get { return propertyName; }
            set { if (propertyName != value) { propertyName = value; NotifyPropertyChanged("PropertyName"); } }
        }

        [DataMember]
        public string Label
        {
            get {return this.label; }
            set { if (this.label != value) { this.label = value; this.NotifyPropertyChanged("Label"); } }
        }

        [DataMember]
        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set { if (this.isReadOnly != value) { this.isReadOnly = value; this.NotifyPropertyChanged("IsReadOnly"); } }
        }

        [DataMember]
        public bool IsOptional
        {
            get { return this.isOptional; }
            set { if (this.isOptional != value) { this.isOptional = value; this.NotifyPropertyChanged("IsOptional"); } }
        }

        [DataMember]
        public bool IsSystem
        {
            get { return this.isSystem; }
            set { if (this.isSystem != value) { this.isSystem = value; this.NotifyPropertyChanged("IsSystem"); } }
        }

        [DataMember]
        public string ValidationError
        {
            get { return this.validationError; }
            set { if (this.validationError != value) { this.validationError = value; this.NotifyPropertyChanged("ValidationError"); } }
        }

        [DataMember]
        public List<string> DependsOn
        {
            get { return this.dependsOn; }
            set { if (this.dependsOn != value) { this.dependsOn = value; this.NotifyPropertyChanged("DependsOn"); } }
        }

        [DataMember]
        public string InfoText
        {
            get { return this.infoText; }
            set { if (this.infoText != value) { this.infoText = value; this.NotifyPropertyChanged("InfoText"); } }
        }

        /// <summary>
        /// Subclasses override this to create their own type, so calling Clone through a base
        /// reference still yields the derived type.
        /// </summary>
        public virtual MetaDataBaseDTO Clone()
        {
            var tgt = new MetaDataBaseDTO();
            CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(MetaDataBaseDTO tgt)
        {
            // A new list is built so that source and copy can be changed separately; a null list
            // stays null in the copy.
            tgt.DependsOn = DependsOn == null ? null : new List<string>(DependsOn);
            tgt.IsSystem = IsSystem;
            tgt.IsOptional = IsOptional;
            tgt.IsReadOnly = IsReadOnly;
            tgt.Label = Label;
            tgt.PropertyName = PropertyName;
            tgt.ValidationError = ValidationError;
            tgt.InfoText = InfoText;
        }

        /// <summary>
        /// A null visitor is ignored rather than raising an exception.
        /// </summary>
        virtual public void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleBase(this);
        }


    }
}
