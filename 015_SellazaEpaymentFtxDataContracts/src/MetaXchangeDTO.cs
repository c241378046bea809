/*
 * Carries one exchange of metadata between the two sides: an id, a contract id, a semaphore string
 * and an optional page and button set. Its serialization hooks forward the same context to the
 * page, so the page can prepare itself before writing and after reading. Clone deep-copies the
 * page and the buttons. Accept accepts only a visitor that implements IFtxDataContractVisitor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class MetaXchangeDTO : DataContractBase
    {
        private Guid id;
        private Guid contractId;
        private string semaphore;
        private MetaDataPageDTO metaPage; 
        private MetaDataButtonsDTO buttons;

        [DataMember(IsRequired = true)]
        public Guid Id
        {
            get { return id; }
            set { if (id != value) { id = value; NotifyPropertyChanged("Id"); } }
        }

        [DataMember(IsRequired = true)]
        public Guid ContractId
        {
            get { return contractId; }
            set { if (contractId != value) { contractId = value; NotifyPropertyChanged("ContractId"); } }
        }
               
        [DataMember(IsRequired = true)]
        public string Semaphore
        {
            get { return semaphore; }
            set { if (semaphore != value) { semaphore = value; NotifyPropertyChanged("Semaphore"); } }
        }
       
        [DataMember(IsRequired = false)]
        public MetaDataPageDTO MetaPage
        {
            get { return this.metaPage; }
            set { if (metaPage != value) { this.metaPage = value; this.NotifyPropertyChanged("MetaPage"); } }
        }

        [DataMember(IsRequired = false)]
        public MetaDataButtonsDTO Buttons
        {
            get { return this.buttons; }
            set { if (buttons != value) { this.buttons = value; this.NotifyPropertyChanged("Buttons"); } }
        }

        [OnSerializing]
        public void OnSerializing(StreamingContext context)
        {
            // A null page is skipped.
            if (MetaPage != null)
                 MetaPage.OnSerializing(context);
        }

        [OnDeserialized]
        public void OnDeserializing(StreamingContext context)
        {
            // Runs after this object has been read, because of the OnDeserialized attribute, so
            // MetaPage is already filled in.
            if (MetaPage != null)
                MetaPage.OnDeserializing(context);
        }

        public virtual MetaXchangeDTO Clone()
        {
            MetaXchangeDTO tgt = new MetaXchangeDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        public void CopyTo(MetaXchangeDTO tgt)
        {
            tgt.Id = this.Id;
            tgt.ContractId = this.ContractId;
            tgt.Semaphore = this.Semaphore;
            if (this.MetaPage == null)
                tgt.MetaPage = null;
            else
                tgt.MetaPage = this.MetaPage.Clone();
            if (this.Buttons == null)
                tgt.Buttons = null;
            else
            {
                // The copy gets a fresh buttons object filled by the source, so the two do not
                // share one instance.
                tgt.Buttons = new MetaDataButtonsDTO();
                this.Buttons.CopyTo(tgt.Buttons);
            }
        }

        public override void Accept(Common.DataContracts.IDataContractBaseVisitor visitor, object[] args = null)
        {
            // The as cast yields null for a visitor of the wrong type, and that case falls through
            // to the exception; the args parameter is not used.
            var v = visitor as IFtxDataContractVisitor;
            if (v != null)
                v.VisitMetaXchange(this);
            else
                throw new Exception(string.Format("The visitor does not have the correct type. Found[{0}], Expected{1}]", visitor.GetType().Name, typeof(IFtxDataContractVisitor).Name));
        }
    }
}
