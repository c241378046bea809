using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Meta data of type int
    /// </summary>
    [DataContract()]
    public class MetaDataIntDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// Null means no value has been entered; Minimum and Maximum are plain ints and so always
        /// carry a value, zero when unset.
        /// </summary>
        private int? data;
        private int minimum;
        private int maximum;
        private string secondLabel;

        /// <summary>
        /// The actual int value
        /// </summary>
        [DataMember()]
        public int? Data
        {
            get
            {
                return data;
            }
            set
            {
                // Setting the same value again raises no change notification, so listeners only
                // hear about real changes.
                if (data != value)
                {
                    data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// The minimum int value
        /// </summary>
        [DataMember()]
        public int Minimum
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
        /// The maximum int value
        /// </summary>
        [DataMember()]
        public int Maximum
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
            var metaData = new MetaDataIntDTO();
            // CopyTo copies the base members first, then the int-specific ones, so the clone
            // matches this object field for field.
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataIntDTO tgt)
        {
            base.CopyTo(tgt);
            // Every assignment goes through the target's setters, so each changed value raises a
            // notification on the target.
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
            // A null visitor is ignored rather than rejected, so Accept never throws for a missing
            // visitor.
            if (v != null)
            {
                v.HandleInt(this);
            }
        }
    }
}
