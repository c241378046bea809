/*
 * Holds one unsigned 16-bit meta-data item: an optional value, a minimum and a maximum bound, and
 * a second label. Each setter raises a property-change notification only when the value actually
 * changes. Clone creates a new instance and CopyTo fills it after the base members are copied.
 * Accept hands the item to the visitor's HandleUShort.
 */
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data transfer object for MetaDataUShort
    /// </summary>
    [DataContract()]
    public class MetaDataUShortDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// Data is nullable so that "no value" can be told apart from 0; Minimum and Maximum are
        /// not nullable, default to 0, and range from 0 to 65535.
        /// </summary>
        private ushort? data;
        private ushort minimum;
        private ushort maximum;
        private string secondLabel;

        /// <summary>
        /// The actual ushort value
        /// </summary>
        [DataMember()]
        public ushort? Data
        {
            get
            {
                return data;
            }
            set
            {
                // The lifted comparison treats null as a distinct value: going from null to 0
                // evaluates null != 0 as true and notifies, while null to null is false and does
                // nothing.
                if (data != value)
                {
                    data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// The minimum ushort value
        /// </summary>
        [DataMember()]
        public ushort Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                // No check ties Minimum, Maximum and Data together here; for example, Minimum 10
                // with Maximum 5 is stored as given.
                if (minimum != value)
                {
                    minimum = value;
                    NotifyPropertyChanged("Minimum");
                }
            }
        }

        /// <summary>
        /// The maximum ushort value
        /// </summary>
        [DataMember()]
        public ushort Maximum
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
            var metaData = new MetaDataUShortDTO();
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataUShortDTO tgt)
        {
            // Base members are copied first through base.CopyTo. The four fields set afterwards
            // are value types and an immutable string, so they need no deeper copy.
            base.CopyTo(tgt);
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
            // A null visitor is ignored without error, unlike MetaDataPageDTO.Accept, which throws
            // for a visitor of the wrong type.
            if (v != null)
            {
                v.HandleUShort(this);
            }
        }
    }
}
