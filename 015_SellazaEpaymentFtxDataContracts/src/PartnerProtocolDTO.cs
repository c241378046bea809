/*
 * Extends a protocol description with a map from authentication mode to text, and copies that map
 * into a fresh dictionary when cloned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	[DataContract]
	public class PartnerProtocolDTO : ProtocolDTO
	{
        private Dictionary<AuthModeDTO, string> authModes;
        [DataMember(IsRequired = true)]
        public Dictionary<AuthModeDTO, string> AuthModes { get { return authModes; } set { if (authModes != value) { authModes = value; NotifyPropertyChanged("AuthModes"); } } }

		public override ProtocolDTO Clone ()
		{
			var tgt = new PartnerProtocolDTO ();
			CopyTo (tgt);
			return tgt;
		}

		public void CopyTo(PartnerProtocolDTO tgt)
		{
			base.CopyTo (tgt);
			// The Dictionary copy constructor throws ArgumentNullException on a null map, so
			// AuthModes must be set before copying.
			tgt.AuthModes = new Dictionary<AuthModeDTO, string>(this.AuthModes);
		}
	}
}
