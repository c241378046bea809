using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data transfer object for MetaDataUIntDTO
    /// </summary>
    [DataContract()]
    public class MetaDataUIntDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// Null means no value has been entered; Minimum and Maximum are non-nullable and default
        /// to zero, so a range of 0 to 0 is what an unset field carries.
        /// </summary>
        private uint? data;
        private uint minimum;
        private uint maximum;
        private string secondLabel;

        /// <summary>
        /// The actual uint value
        /// </summary>
        [DataMember()]
        public uint? Data
        {
            get
            {
                return data;
            }
            set
            {
                // Assigning an equal value raises no notification; only an actual change reaches
                // listeners.
                if (data != value)
                {
                    data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// The minimum uint value
        /// </summary>
        [DataMember()]
        public uint Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                if (minimum != value)
                {
                    minimum = value;
                    NotifyPropertyChanged("Minimum");
                }
            }
        }

        /// <summary>
        /// The maximum uint value
        /// </summary>
        [DataMember()]
        public uint Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                if (maximum != value)
                {
                    maximum = value;
                    NotifyPropertyChanged("Maximum");
                }
            }
        }

        /// <summary>
        /// An optional second label
        /// </summary>
        [DataMember()]
        public string SecondLabel
        {
            get
            {
                return secondLabel;
            }
            set
            {
                if (secondLabel != value)
                {
                    secondLabel = value;
                    NotifyPropertyChanged("SecondLabel");
                }
            }
        }

        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns></returns>
        public override MetaDataBaseDTO Clone()
        {
            var metaData = new MetaDataUIntDTO();
            // CopyTo fills the new instance, including the base members, before it is returned.
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataUIntDTO tgt)
        {
            base.CopyTo(tgt);
            // The target's setters are used, so each differing value raises a notification on the
            // target.
            tgt.Data = Data;
            tgt.Minimum = Minimum;
            tgt.Maximum = Maximum;
            tgt.SecondLabel = SecondLabel;
        }

        /// <summary>
        /// Visits the IMetaDataVisitor
        /// </summary>
        /// <param name="v"></param>
        public override void Accept(IMetaDataVisitor v)
        {
            // A null visitor is silently skipped.
            if (v != null)
            {
                v.HandleUInt(this);
            }
        }
    }
}
