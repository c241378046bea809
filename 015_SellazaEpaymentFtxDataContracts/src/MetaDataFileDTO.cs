/*
 * Describes a file field: an abstract base holds the extension map, the file-store id and a lock
 * flag, and two concrete types, one for upload and one for download, add only their own Clone and
 * Accept. Both concrete types pass themselves to HandleFile, so a visitor can tell them apart only
 * by their runtime type. Each Clone creates its own type and fills it through the shared CopyTo.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;
using System;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    [DataContract]
    public class MetaDataFileUploadDTO : MetaDataFileDTO
    {
        public override MetaDataBaseDTO Clone()
        {
            // The variable is typed MetaDataFileDTO so that the CopyTo overload declared on that
            // class is chosen.
            MetaDataFileDTO tgt = new MetaDataFileUploadDTO();
            this.CopyTo(tgt);
            return tgt;
        }

        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleFile(this);
        }
    }

    [DataContract]
    public class MetaDataFileDownloadDTO : MetaDataFileDTO
    {
        public override MetaDataBaseDTO Clone()
        {
            MetaDataFileDTO tgt = new MetaDataFileDownloadDTO();
            this.CopyTo(tgt);
            return tgt;
        }
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
                v.HandleFile(this);
        }
    }

    [DataContract]
    public abstract class MetaDataFileDTO : MetaDataBaseDTO
    {
        private Dictionary<string, string> extensions;
        private Guid fileStoreId;
        private bool isLocked;

        [DataMember]
        public Dictionary<string, string> Extensions
        {
            get { return extensions; }
            // The setter compares references, so changing entries in the existing dictionary
            // raises no notification.
            set { if (extensions != value) { extensions = value; NotifyPropertyChanged("Extensions"); } }
        }

        [DataMember]
        public Guid FileStoreId
        {
            get { return fileStoreId; }
            set { if (fileStoreId != value) { fileStoreId = value; NotifyPropertyChanged("FileStoreId"); } }
        }

        [DataMember]
        public bool IsLocked
        {
            get { return this.isLocked; }
            set { if (this.isLocked != value) { this.isLocked = value; this.NotifyPropertyChanged("IsLocked"); } }
        }

        #region Clone (copy)
        public void CopyTo(MetaDataFileDTO tgt)
        {
            base.CopyTo(tgt);
            if (this.Extensions == null)
                tgt.Extensions = null;
            else
                tgt.Extensions = new Dictionary<string, string>(this.Extensions);

            tgt.FileStoreId = this.FileStoreId;
            tgt.IsLocked = this.IsLocked;
        }
        #endregion
    }
}
