using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	/// <summary>
	/// Transfer object for Partner
	/// </summary>
	[DataContract()]
	public class PartnerDTO : DataContractBase
	{
		/// <summary>
		/// Every member is marked IsRequired, so the data contract serializer expects each of them
		/// in incoming data.
		/// </summary>
		private int clearingNumber;
		private string id;
		private string bic;
		private string name;
		private string city;
		private List<PartnerProtocolDTO> protocols;

		/// <summary>
        /// Clearing number
		/// </summary>
		[DataMember( IsRequired = true )]
		public int ClearingNumber
		{
			get
			{
				return clearingNumber;
			}
			set
			{
				if( clearingNumber != value )
				{
					clearingNumber = value;
					NotifyPropertyChanged( "ClearingNumber" );
				}
			}
		}

		/// <summary>
		/// Partner id 
		/// </summary>
		[DataMember( IsRequired = true )]
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				if( id != value )
				{
					id = value;
					NotifyPropertyChanged( "Id" );
				}
			}
		}

		/// <summary>
		/// BIC code
		/// </summary>
		[DataMember( IsRequired = true )]
		public string Bic
		{
			get
			{
				return bic;
			}
			set
			{
				if( bic != value )
				{
					bic = value;
					NotifyPropertyChanged( "Bic" );
				}
			}
		}

		/// <summary>
		/// Name of the partner
		/// </summary>
		[DataMember( IsRequired = true )]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if( name != value )
				{
					name = value;
					NotifyPropertyChanged( "Name" );
				}
			}
		}

		/// <summary>
		/// Name of the city
		/// </summary>
		[DataMember( IsRequired = true )]
		public string City
		{
			get
			{
				return city;
			}
			set
			{
				if( city != value )
				{
					city = value;
					NotifyPropertyChanged( "City" );
				}
			}
		}

		/// <summary>
		/// The protocols this partner support
		/// </summary>
		[DataMember( IsRequired = true )]
		public List<PartnerProtocolDTO> Protocols
		{
			get
			{
				return protocols;
			}
			set
			{
				if( protocols != value )
				{
					protocols = value;
					NotifyPropertyChanged( "Protocols" );
				}
			}
		}


		/// <summary>
		/// Creates a clone of this object
		/// </summary>
		/// <returns></returns>
		public virtual PartnerDTO Clone()
		{
			var newPartner = new PartnerDTO();
			CopyTo( newPartner );
			return newPartner;
		}

		/// <summary>
		/// Copies this object to the target
		/// </summary>
		/// <param name="tgt"></param>
        public void CopyTo(PartnerDTO tgt)
		{
			tgt.ClearingNumber = ClearingNumber;
			tgt.Id = Id;
			tgt.Bic = Bic;
			tgt.Name = Name;
			tgt.City = City;
			tgt.Protocols = new List<PartnerProtocolDTO>();
			// This throws when Protocols is null, so a partner must have a list before it is
			// cloned.
			foreach( var protocol in Protocols )
			{
				// Each protocol is copied into a new object, so the clone shares no protocol
				// instances with the source.
				var newPartnerProtocol = new PartnerProtocolDTO();
				protocol.CopyTo( newPartnerProtocol );
				tgt.Protocols.Add( newPartnerProtocol );
			}
		}
	}
}
