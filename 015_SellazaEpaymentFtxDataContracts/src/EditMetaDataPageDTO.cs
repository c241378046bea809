/*
 * Bundles a contract, a list of meta-data pages and the page currently being edited into one
 * serializable object. The serialization callbacks pass the serializer's before-writing and
 * after-reading notifications on to the contract and to each page, so the pages can in turn reach
 * the date items they hold. Clone makes a new instance and CopyTo fills it: the contract is copied
 * through its own CopyTo, and each page and the current page are cloned separately.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data contract object for a metafata for a client page
    /// </summary>
    [DataContract()]
    public class EditMetaDataPageDTO : DataContractBase
    {
        private ContractDetailDTO contract;
        private List<MetaDataPageDTO> metaData;
        private MetaDataPageDTO currentPage;

        /// <summary>
        /// The contract
        /// </summary>
        [DataMember( IsRequired = true )]
        public ContractDetailDTO Contract
        {
            get
            {
                return contract;
            }
            set
            {
                // The setter stores the value and calls NotifyPropertyChanged only when the new
                // reference differs, so assigning the same contract again raises nothing.
                if (contract != value )
                {
                    contract = value;
                    NotifyPropertyChanged("Contract");
                }
            }
        }

        /// <summary>
        /// The meta data
        /// </summary>
        [DataMember( IsRequired = true )]
        public List<MetaDataPageDTO> MetaData
        {
            get
            {
                return metaData;
            }
            set
            {
                if (metaData != value)
                {
                    metaData = value;
                    NotifyPropertyChanged("MetaData");
                }
            }
        }

        /// <summary>
        /// The current client page
        /// </summary>
        [DataMember(IsRequired = true)]
        public MetaDataPageDTO CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                if (currentPage != value)
                {
                    currentPage = value;
                    NotifyPropertyChanged("CurrentPage");
                }
            }
        }


        /// <summary>
        /// Passes the serializing notification on to the contract and the pages
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing()]
        public void OnSerializing(StreamingContext context)
        {
            // Each member is checked for null before forwarding, so a partly filled object can
            // still be serialized. The order is contract, then current page, then each page in
            // MetaData.
            if (Contract != null)
            {
                Contract.OnSerializing(context);
            }

            if (CurrentPage != null)
            {
                CurrentPage.OnSerializing(context);
            }

            if (MetaData != null)
            {
                foreach (var page in MetaData)
                {
                    page.OnSerializing(context);
                }
            }
        }

        /// <summary>
        /// Passes the deserialized notification on to the contract and the pages
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized()]
        public void OnDeserializing(StreamingContext context)
        {
            // Marked OnDeserialized, this runs after the serializer has filled Contract,
            // CurrentPage and MetaData, so the forwarded calls act on the values that were read.
            if (Contract != null)
            {
                Contract.OnDeserializing(context);
            }

            if (CurrentPage != null)
            {
                CurrentPage.OnDeserializing(context);
            }

            if (MetaData != null)
            {
                foreach (var page in MetaData)
                {
                    page.OnDeserializing(context);
                }
            }
        }

        /// <summary>
        /// Clons this object
        /// </summary>
        /// <returns></returns>
        public virtual EditMetaDataPageDTO Clone()
        {
            var newEditMetaData = new EditMetaDataPageDTO();
            CopyTo(newEditMetaData);
            return newEditMetaData;
        }

        /// <summary>
        /// Copy this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(EditMetaDataPageDTO tgt)
        {
            // Contract, MetaData and CurrentPage must all be non-null here, since none is checked.
            // A null member ends the copy with a NullReferenceException partway through, after the
            // earlier members have already been set on tgt.
            tgt.Contract = new ContractDetailDTO();
            Contract.CopyTo(tgt.Contract);
            tgt.MetaData = new List<MetaDataPageDTO>();
            foreach (var page in MetaData)
            {
                tgt.MetaData.Add(page.Clone());
            }
            // CurrentPage is cloned on its own, so even if it is one of the pages in MetaData,
            // tgt.CurrentPage is a separate object from its clone in tgt.MetaData.
            tgt.CurrentPage = CurrentPage.Clone();
        }
    }
}
