using System.Runtime.Serialization;
using Sellaza.Epayment.Ftx.DataContracts.MetaData;

namespace Sellaza.Epayment.Ftx.DataContracts
{
    /// <summary>
    /// Meta data for URL
    /// </summary>
    [DataContract()]
    public class MetaDataUrlDTO : MetaDataStringDTO
    {
        /// <summary>
        /// Creates a clone of this object
        /// </summary>
        /// <returns></returns>
        public override MetaDataBaseDTO Clone()
        {
            var metaData = new MetaDataUrlDTO();
            // A URL field carries exactly the string field's members; only the concrete type and
            // the visitor call differ.
            CopyTo(metaData);
            return metaData;
        }

        /// <summary>
        /// Copies this object to the target
        /// </summary>
        /// <param name="tgt"></param>
        public void CopyTo(MetaDataUrlDTO tgt)
        {
            base.CopyTo(tgt);
        }

        /// <summary>
        /// Visits the IMetaDataVisitor
        /// </summary>
        /// <param name="v"></param>
        public override void Accept(IMetaDataVisitor v)
        {
            if (v != null)
            {
                // The visitor can tell a URL apart from an ordinary string only through this
                // dedicated call.
                v.HandleUrl(this);
            }
        }
    }
}
