/*
 * Extends two public DTOs with internal-only string members: a file path, and a session handle
 * plus idle semaphore for a batch log. Each added property raises NotifyPropertyChanged only when
 * the new value differs. Clone builds a new instance and fills it through CopyTo, which runs
 * base.CopyTo for the inherited part before copying the added members.
 */
namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using Sellaza.Epayment.Ftx.DataContracts;

    [DataContract]
    [KnownType(typeof(FileInfoDTO))]
    [XmlInclude(typeof(FileInfoDTO))]
    public class FileInfoInternalDTO : FileInfoDTO
    {
        /// <summary>
        /// IsRequired = false lets data that lacks FilePath still deserialize, leaving the property
        /// null.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string FilePath
        {
            get { return filePath; }
            set
            {
                // String != compares by value, so assigning an equal string, or null over null,
                // raises no notification.
                if (filePath != value)
                {
                    filePath = value;
                    NotifyPropertyChanged("FilePath");
                }
            }
        }
        private string filePath;

        public FileInfoInternalDTO Clone()
        {
            var p = new FileInfoInternalDTO();
            CopyTo(p);
            return p;
        }

        public void CopyTo(FileInfoInternalDTO tgt)
        {
            base.CopyTo(tgt);
            // The value goes through the target's setter, so the target raises its own FilePath
            // notification only if its old value differed.
            tgt.FilePath = FilePath;
        }
    }

    [DataContract]
    [KnownType(typeof(BatchLogDTO))]
    [XmlInclude(typeof(BatchLogDTO))]
    public class BatchLogInternalDTO : BatchLogDTO
    {
        [DataMember(IsRequired = false)]
        public string SessionHandle
        {
            get { return sessionHandle; }
            set
            {
                if (sessionHandle != value)
                {
                    sessionHandle = value;
                    NotifyPropertyChanged("SessionHandle");
                }
            }
        }
        private string sessionHandle;

        [DataMember(IsRequired = false)]
        public string IdleSemaphore
        {
            get { return idleSemaphore; }
            set
            {
                if (idleSemaphore != value)
                {
                    idleSemaphore = value;
                    NotifyPropertyChanged("IdleSemaphore");
                }
            }
        }
        private string idleSemaphore;

        public BatchLogInternalDTO Clone()
        {
            var p = new BatchLogInternalDTO();
            CopyTo(p);
            return p;
        }

        public void CopyTo(BatchLogInternalDTO tgt)
        {
            base.CopyTo(tgt);
            // Same order as FileInfoInternalDTO.CopyTo: inherited members via base.CopyTo, then
            // both added strings through the target's setters, each notifying only on change.
            tgt.SessionHandle = SessionHandle;
            tgt.IdleSemaphore = IdleSemaphore;
        }
    }
}
