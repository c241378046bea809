using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Data transfer object for MetaDataImage
    /// </summary>
    [DataContract()]
    public class MetaDataImageDTO : MetaDataBaseDTO
    {
        /// <summary>
        /// A Guid cannot be null; an unset image holds Guid.Empty.
        /// </summary>
        private Guid imageFile;


        /// <summary>
        /// The id of the image file
        /// </summary>
        [DataMember()]
        public Guid ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                if (imageFile != value)
                {
                    imageFile = value;
                    NotifyPropertyChanged("ImageFile");
                }
            }
        }

        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns></returns>
        public override MetaDataBaseDTO Clone()
        {
            var metaData = new MetaDataImageDTO();
            // The clone gets the base members and the image id through CopyTo.
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataImageDTO tgt)
        {
            base.CopyTo(tgt);
            tgt.ImageFile = ImageFile;
        }

        /// <summary>
        /// Visits the IMetaDataVisitor
        /// </summary>
        /// <param name="v"></param>
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
            {
                // Only a non-null visitor is called.
                v.HandleImage(this);
            }
        }
    }
}
