/*
 * Extends the choice metadata with a cancel item and a default item, deep-copies both in CopyTo
 * after the base members, and dispatches to a visitor's HandleButtons.
 */
using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class MetaDataButtonsDTO : MetaDataChoiceDTO
    {
        private Item cancel;
        [DataMember]
        public Item Cancel { get { return cancel; } set { if (cancel != value) { cancel = value; NotifyPropertyChanged("Cancel"); } } }

        private Item def;
        [DataMember]
        public Item Default { get { return def; } set { if (def != value) { def = value; NotifyPropertyChanged("Default"); } } }

        /// <summary>
        /// Returns a MetaDataButtonsDTO, so the override keeps the subtype.
        /// </summary>
        public override MetaDataBaseDTO Clone()
        {
            var tgt = new MetaDataButtonsDTO();
            CopyTo(tgt);

            return tgt;
        }

        public void CopyTo(MetaDataButtonsDTO tgt)
        {
            base.CopyTo(tgt);

            // Each item is cloned rather than shared, and a null item stays null.
            tgt.Cancel = Cancel == null ? null : Cancel.Clone();
            tgt.Default = Default == null ? null : Default.Clone();
        }

        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleButtons(this);
        }
    }
}
