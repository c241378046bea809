/*
 * Bundles a contract detail with a metadata page, optional buttons, the running and last process
 * descriptions and a log id for transfer as a data contract. Its serialization hooks forward to
 * the hooks of the nested Contract and MetaPage, and Clone produces a deep copy through CopyTo.
 */
using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	[DataContract]
	public class InitContractDTO : DataContractBase
    {
        private ContractDetailDTO contract;
		[DataMember(IsRequired = true)]
		public ContractDetailDTO Contract { get { return contract; } set { if(contract != value) { contract = value; NotifyPropertyChanged("Contract"); } } }

        private MetaDataPageDTO metaPage;
		[DataMember(IsRequired = true)]
		public MetaDataPageDTO MetaPage { get { return metaPage; } set { if(metaPage != value) { metaPage = value; NotifyPropertyChanged("MetaPage"); } } }

        private MetaDataChoiceDTO buttons;
        [DataMember(IsRequired = false)]
        public MetaDataChoiceDTO Buttons { get { return buttons; } set { if (buttons != value) { buttons = value; NotifyPropertyChanged("Buttons"); } } }

        private ProcessDescription currentProc;
        [DataMember(IsRequired = false)]
        public ProcessDescription CurrentProcess { get { return currentProc; } set { if (currentProc != value) { currentProc = value; NotifyPropertyChanged("CurrentProcess"); } } }

        private ProcessDescription lastResult;
        [DataMember(IsRequired = false)]
        public ProcessDescription LastResult { get { return lastResult; } set { if (lastResult != value) { lastResult = value; NotifyPropertyChanged("LastResult"); } } }

        private Guid logId;
        [DataMember(IsRequired = false)]
        public Guid LogId { get { return logId; } set { if (logId != value) { logId = value; NotifyPropertyChanged("LogId"); } } }
        
        /// <summary>
        /// A plain title and description pair with auto-properties, so changing it raises no
        /// notification; CopyTo duplicates it field by field rather than sharing it.
        /// </summary>
        [DataContract]
        public class ProcessDescription
        {
            [DataMember]
            public string Title { get; set; }
            [DataMember]
            public string Description { get; set; }
        }

		/// <summary>
		/// The nested objects' hooks are called explicitly here, on this object's own serializing
		/// event, and a null Contract or MetaPage is skipped.
		/// </summary>
		[OnSerializing]
		public void OnSerializing(StreamingContext context)
		{
			if (Contract != null) 
            {
                Contract.OnSerializing(context);
			}

			if (MetaPage != null) 
            {	
                MetaPage.OnSerializing(context);
			}
		}

		/// <summary>
		/// Mirrors the serializing hook once this object has been read, again skipping a null
		/// Contract or MetaPage.
		/// </summary>
		[OnDeserialized]
		public void OnDeserializing(StreamingContext context)
		{
			if (Contract != null) 
            {
                Contract.OnDeserializing(context);
			}

			if (MetaPage != null) 
            {
                MetaPage.OnDeserializing(context);
			}
		}

		public virtual InitContractDTO Clone ()
		{
			var tgt = new InitContractDTO ();
            CopyTo (tgt);
			return tgt;
		}

		public void CopyTo(InitContractDTO tgt)
		{
			// Contract and MetaPage are read without a null check, so both must be set before
			// copying. Contract is copied into a new ContractDetailDTO, MetaPage through its own
			// Clone.
			tgt.Contract = new ContractDetailDTO ();
			Contract.CopyTo (tgt.Contract);
			tgt.MetaPage = MetaPage.Clone ();
            // Each ProcessDescription is duplicated into a new instance so source and copy never
            // share one; null stays null.
            if (CurrentProcess == null)
            {
                tgt.CurrentProcess = null;
            }
            else
            {
                tgt.CurrentProcess = new InitContractDTO.ProcessDescription(){Title=CurrentProcess.Title, Description=CurrentProcess.Description};
            }
            if (LastResult == null)
            {
                tgt.LastResult = null;
            }
            else
            {
                tgt.LastResult = new InitContractDTO.ProcessDescription(){Title=LastResult.Title, Description=LastResult.Description};
            }
            tgt.LogId = LogId;
            // A null Buttons stays null; otherwise the copy is always a plain MetaDataChoiceDTO
            // filled by CopyTo, whatever the runtime type of Buttons.
            if (Buttons == null)
            {
                tgt.Buttons = null;
            }
            else
            {
                tgt.Buttons = new MetaDataChoiceDTO();
                Buttons.CopyTo(tgt.Buttons);
            }
		}
	}
}
