using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data transfer object for MetaDataGroup
    /// </summary>
    [DataContract()]
    public class MetaDataGroupDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// Items can hold any metadata type, including nested groups, so the tree below a group can
        /// be arbitrarily deep.
        /// </summary>
        private List<MetaDataBaseDTO> items;

        /// <summary>
        /// The items int this group
        /// </summary>
        [DataMember()]
        public List<MetaDataBaseDTO> Items
        {
            get
            {
                return items;
            }
            set
            {
                if (items != value)
                {
                    items = value;
                    NotifyPropertyChanged("Items");
                }
            }
        }

        /// <summary>
        /// Clients can use this method to update dates serialized as strings (not native date objects)
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing()]
        public void OnSerializing(StreamingContext context)
        {
            // A null item list is allowed and leaves nothing to forward.
            if (items != null)
            {
                foreach (MetaDataBaseDTO item in items)
                {
                    // Date items and nested groups receive the hook directly from this method,
                    // which is how nested date fields are reached.
                    if (item is MetaDataDateTimeDTO)
                    {
                        (item as MetaDataDateTimeDTO).OnSerializing(context);
                    }

                    // The recursion into nested groups carries the hook down to date fields at any
                    // depth.
                    if (item is MetaDataGroupDTO)
                    {
                        (item as MetaDataGroupDTO).OnSerializing(context);
                    }
                }
            }
        }

        /// <summary>
        /// Clients can use this method to update the dates while they are beeing deserialized
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized()]
        public void OnDeserializing(StreamingContext context)
        {
            // This runs after deserialization has finished, despite its name, so the items are
            // already populated when they are walked.
            if (items != null)
            {
                foreach (MetaDataBaseDTO item in items)
                {
                    if (item is MetaDataDateTimeDTO)
                    {
                        (item as MetaDataDateTimeDTO).OnDeserializing(context);
                    }

                    if (item is MetaDataGroupDTO)
                    {
                        (item as MetaDataGroupDTO).OnDeserializing(context);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns></returns>
        public override MetaDataBaseDTO Clone()
        {
            var metaData = new MetaDataGroupDTO();
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataGroupDTO tgt)
        {
            base.CopyTo(tgt);
            tgt.Items = new List<MetaDataBaseDTO>();
            // This throws if Items is null, so a group must have a list, even an empty one, before
            // it is cloned.
            foreach (var item in Items)
            {
                // Each child is cloned through its virtual Clone, so the copy is deep and keeps
                // every item's concrete type.
                tgt.Items.Add(item.Clone());
            }
        }

        /// <summary>
        /// Visits the IMetaDataVisitor
        /// </summary>
        /// <param name="v"></param>
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
            {
                v.HandleGroup(this);
            }
        }

    }
}
