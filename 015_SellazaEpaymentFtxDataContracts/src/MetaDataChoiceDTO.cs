/*
 * Describes a field where one option is chosen from a list: Data holds the chosen Item, Items
 * holds the candidates and UseRadioButtons is a display flag. The nested Item carries a key, name,
 * selection and visibility, and raises its own change notification because it does not derive from
 * DataContractBase. CopyTo deep-copies both the chosen item and every candidate.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class MetaDataChoiceDTO : MetaDataBaseDTO
    {
        private MetaDataChoiceDTO.Item data;
        private List<MetaDataChoiceDTO.Item> items;
        private bool useRadionButtons;

        [DataMember]
        public MetaDataChoiceDTO.Item Data
        {
            get { return data; }
            // The comparison is by reference, so an Item whose fields are equal but which is a
            // different object still counts as a change.
            set { if (data != value) { data = value; NotifyPropertyChanged("Data"); } }
        }

        [DataMember]
        public List<MetaDataChoiceDTO.Item> Items
        {
            get { return items; }
            set { if (items != value) { items = value; NotifyPropertyChanged("Items"); } }
        }

        [DataMember]
        public bool UseRadioButtons
        {
            get { return this.useRadionButtons; }
            set { if (this.useRadionButtons != value) { this.useRadionButtons = value; NotifyPropertyChanged("UseRadioButtons"); } }
        }

        public override MetaDataBaseDTO Clone()
        {
            var tgt = new MetaDataChoiceDTO();
            CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(MetaDataChoiceDTO tgt)
        {
            base.CopyTo(tgt);
            if (this.Data == null)
                tgt.Data = null;
            else
                tgt.Data = this.Data.Clone();
            // The target always receives a list, so a null Items in the source becomes an empty
            // list in the copy.
            tgt.Items = new List<Item>();
            if (this.Items != null)
                foreach (Item i in this.Items)
                    tgt.Items.Add(i.Clone());
            tgt.UseRadioButtons = this.UseRadioButtons;

        }
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleChoice(this);
        }

        [DataContract]
        public class Item : INotifyPropertyChanged
        {
            private Guid key;
            private string name;
            private bool isSelected;
            /// <summary>
            /// New items start visible. The data contract serializer does not run field
            /// initializers, so a deserialized item takes IsVisible from the incoming data instead.
            /// </summary>
            private bool isVisible = true;

            [DataMember]
            public Guid Key
            {
                get { return key; }
                set { if (key != value) { key = value; NotifyPropertyChanged("Key"); } }
            }

            [DataMember]
            public string Name
            {
                get { return name; }
                set { if (name != value) { name = value; NotifyPropertyChanged("Name"); } }
            }

            [DataMember]
            public bool IsSelected
            {
                get { return isSelected; }
                set { if (isSelected != value) { isSelected = value; NotifyPropertyChanged("IsSelected"); } }
            }

            [DataMember]
            public bool IsVisible
            {
                get { return isVisible; }
                set { if (isVisible != value) { isVisible = value; NotifyPropertyChanged("IsVisible"); } }
            }

            public virtual Item Clone()
            {
                // Copies the four values only; handlers subscribed to PropertyChanged stay with
                // the original.
                return new Item() { Key = this.Key, Name = this.Name, IsSelected = this.IsSelected, IsVisible = this.IsVisible };
            }

            #region INotifyPropertyChanged Members
            public event PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(string propertyName)
            {
                // When there are no subscribers the event is null, so the check skips raising it.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
        }

    }
}
