/*
 * Describes a double-valued field with a nullable value, lower and upper bounds and a second
 * label. Each setter raises change notification on a real change, Clone and CopyTo copy the base
 * members and then these four, and Accept sends the object to HandleDouble.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class MetaDataDoubleDTO : MetaDataBaseDTO
    {
        private double? data;
        private double minimum;
        private double maximum;
        private string secondLabel;

        [DataMember]
        public double? Data
        {
            get { return this.data; }
            // NaN never equals NaN, so assigning NaN while NaN is stored counts as a change and
            // raises the notification again.
            set { if (this.data != value) { this.data = value; this.NotifyPropertyChanged("Data"); } }
        }

        [DataMember]
        public double Minimum
        {
            get { return this.minimum; }
            set { if (this.minimum != value) { this.minimum = value; this.NotifyPropertyChanged("Minimum"); } }
        }

        [DataMember]
        public double Maximum
        {
            get { return this.maximum; }
            set { if (this.maximum != value) { this.maximum = value; this.NotifyPropertyChanged("Maximum"); } }
        }

        [DataMember]
        public string SecondLabel
        {
            get { return this.secondLabel; }
            set { if (this.secondLabel != value) { this.secondLabel = value; NotifyPropertyChanged("SecondLabel"); } }
        }

        #region Clone (copy)
        public override MetaDataBaseDTO Clone()
        {
            MetaDataDoubleDTO tgt = new MetaDataDoubleDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(MetaDataDoubleDTO tgt)
        {
            // The base members are copied first, then the value, the bounds and the label.
            base.CopyTo(tgt);
            tgt.Data = Data;
            tgt.Minimum = Minimum;
            tgt.Maximum = Maximum;
            tgt.SecondLabel = SecondLabel;
        }
        #endregion

        #region Visitor handling
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleDouble(this);
        }
        #endregion
    }
}
