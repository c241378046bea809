/*
 * Adds to the base metadata a nullable boolean value and two texts, one shown for true and one for
 * false. Description picks between the texts, so every setter that affects it raises
 * PropertyChanged for Description as well.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;
using System;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Represents metadata of boolean type.
    /// </summary>
    [DataContract]
    public class MetaDataBoolDTO : MetaDataBaseDTO
    {
        private bool? data;
        private string trueText;
        private string falseText;

        [DataMember]
        public bool? Data
        {
            get { return data; }
            set
            {
                if (data != value)
                {
                    data = value;
                    NotifyPropertyChanged("Data");
                    // Description is computed from Data, so bindings to it must be told to refresh
                    // as well.
                    NotifyPropertyChanged("Description");
                }
            }
        }

        [DataMember]
        public string TrueText
        {
            get { return this.trueText; }
            set { if (trueText != value) { trueText = value; NotifyPropertyChanged("TrueText"); NotifyPropertyChanged("Description"); } }
        }

        [DataMember]
        public string FalseText
        {
            get { return this.falseText; }
            set { if (falseText != value) { falseText = value; NotifyPropertyChanged("FalseText"); NotifyPropertyChanged("Description"); } }
        }

        public string Description
        {
            // A null Data counts as false: null and false both give FalseText, and only true gives
            // TrueText.
            get { return this.Data != null && Data.Value ? this.TrueText : this.FalseText; }
        }

        #region Clone (copy)
        public override MetaDataBaseDTO Clone()
        {
            MetaDataBoolDTO tgt = new MetaDataBoolDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        /// <summary>
        /// Clone passes a MetaDataBoolDTO, so C# picks this overload over the base one; base.CopyTo
        /// copies the shared members first.
        /// </summary>
        public void CopyTo(MetaDataBoolDTO tgt)
        {
            base.CopyTo(tgt);
            tgt.Data = Data;
            tgt.TrueText = TrueText;
            tgt.FalseText = FalseText;
        }
        #endregion

        #region Visitor handling
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleBool(this);
        }
        #endregion
    }
}
