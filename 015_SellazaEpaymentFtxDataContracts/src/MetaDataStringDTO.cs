using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data transfer object for MetaDataString
    /// </summary>
    [DataContract()]
    public class MetaDataStringDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// Unlike the numeric types, an empty field here is a null string, and string comparison in
        /// the setters is by value.
        /// </summary>
        private string data;
        /// <summary>
        /// Both length limits are plain ints that default to zero; nothing here checks that the
        /// minimum is below the maximum.
        /// </summary>
        private int minimumLength;
        private int maximumLength;
        private string secondLabel;
        /// <summary>
        /// The pattern is only stored and copied here; any validation against it happens elsewhere.
        /// </summary>
        private string regEx;


        /// <summary>
        /// The actual data
        /// </summary>
        [DataMember()]
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                // The string != operator compares contents, so setting an equal string raises no
                // notification.
                if (data != value)
                {
                    data = value;
                    NotifyPropertyChanged("Data");
                }
            }
        }

        /// <summary>
        /// The minimum length of the string
        /// </summary>
        [DataMember()]
        public int MinimumLength
        {
            get
            {
                return minimumLength;
            }
            set
            {
                if (minimumLength != value)
                {
                    minimumLength = value;
                    NotifyPropertyChanged("MinimumLength");
                }
            }
        }

        /// <summary>
        /// The maximum length of the string
        /// </summary>
        [DataMember()]
        public int MaximumLength
        {
            get
            {
                return maximumLength;
            }
            set
            {
                if (maximumLength != value)
                {
                    maximumLength = value;
                    NotifyPropertyChanged("MaximumLength");
                }
            }
        }

        /// <summary>
        /// The seccond label of this meta data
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
        /// An optional regular expression for validating the string
        /// </summary>
        [DataMember()]
        public string RegEx
        {
            get
            {
                return regEx;
            }
            set
            {
                if (regEx != value)
                {
                    regEx = value;
                    NotifyPropertyChanged("RegEx");
                }
            }
        }

        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns></returns>
        public override MetaDataBaseDTO Clone()
        {
            var metaData = new MetaDataStringDTO();
            // The password and URL subclasses reuse this CopyTo through their own base.CopyTo
            // call.
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataStringDTO tgt)
        {
            base.CopyTo(tgt);
            // Strings are immutable, so copying the references gives the clone independent values.
            tgt.Data = Data;
            tgt.MinimumLength = MinimumLength;
            tgt.MaximumLength = MaximumLength;
            tgt.SecondLabel = SecondLabel;
            tgt.RegEx = RegEx;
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
                v.HandleString(this);
            }
        }
    }
}
