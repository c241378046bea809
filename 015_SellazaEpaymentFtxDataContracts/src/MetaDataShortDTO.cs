using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data transfer object for MetaDataShort
    /// </summary>
    [DataContract()]
    public class MetaDataShortDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// Null means no value is present; the bounds are non-nullable shorts, limited to the range
        /// -32768 to 32767.
        /// </summary>
        private short? data;
        private short minimum;
        private short maximum;
        private string secondLabel;

        /// <summary>
        /// The actual short value
        /// </summary>
        [DataMember()]
        public short? Data
        {
            get
            {
                return data;
            }
            set
            {
                // Comparing before assigning keeps repeated sets of the same value from raising
                // notifications.
                if (data != value)
                {
                    data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// The minimum short value
        /// </summary>
        [DataMember()]
        public short Minimum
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
        /// The maximum short value
        /// </summary>
        [DataMember()]
        public short Maximum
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
            var metaData = new MetaDataShortDTO();
            // The clone gets the base members and the short-specific members through CopyTo.
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataShortDTO tgt)
        {
            base.CopyTo(tgt);
            // Values are copied through the target's setters, so the target notifies for each
            // field that differs.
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
            // A null visitor is skipped without an error.
            if (v != null)
            {
                v.HandleShort(this);
            }
        }
    }
}
