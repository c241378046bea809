/*
 * Describes a decimal field with a nullable value, lower and upper bounds and a second label, each
 * raising change notification on a real change. Clone and CopyTo copy the shared base members
 * first and then these four, and Accept sends the object to HandleDecimal.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Represents metadata of decimal type.
    /// </summary>
    [DataContract]
    public class MetaDataDecimalDTO : MetaDataBaseDTO
    {
        private decimal? data;
        /// <summary>
        /// The bounds are stored as given, and nothing in this class compares Data with Minimum or
        /// Maximum.
        /// </summary>
        private decimal minimum;
        private decimal maximum;
        private string secondLabel;

        [DataMember]
        public decimal? Data
        {
            get { return this.data; }
            // Null and 0 are unequal, so changing null to 0 raises a notification.
            set { if (this.data != value) {this.data = value; this.NotifyPropertyChanged("Data"); } }
        }       

        [DataMember]
        public decimal Minimum
        {
            get { return this.minimum; }
            set { if (this.minimum != value) { this.minimum = value; this.NotifyPropertyChanged("Minimum"); } }
        }

        [DataMember]
        public decimal Maximum
        {
            get { return this.maximum; }
            set { if (this.maximum != value) {this.maximum = value; this.NotifyPropertyChanged("Maximum");} }
        }

        [DataMember]
        public string SecondLabel
        {
            get { return this.secondLabel; }
            set { if (this.secondLabel != value) { this.secondLabel = value; this.NotifyPropertyChanged("SecondLabel"); } }
        }

        #region Clone (copy)
        public override MetaDataBaseDTO Clone()
        {
            MetaDataDecimalDTO tgt = new MetaDataDecimalDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(MetaDataDecimalDTO tgt)
        {
            base.CopyTo(tgt);
            // The values are decimals, so the copy holds its own values.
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
                v.HandleDecimal(this);
        }
        #endregion
    }
}
