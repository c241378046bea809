using System;
using System.Runtime.Serialization;
using Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.DataContracts
{
	/// <summary>
	/// Contract for Protocol
	/// </summary>
	[DataContract()]
	public class ProtocolDTO : DataContractBase
	{
		/// <summary>
		/// The type is copied by assignment in CopyTo, so a clone shares the same ContractTypeDTO
		/// value.
		/// </summary>
		private ContractTypeDTO type;
		private string name;

		/// <summary>
		/// The type 
		/// </summary>
		[DataMember( IsRequired = true )]
		public ContractTypeDTO Type
		{
			get
			{
				return type;
			}
			set
			{
				if( type != value )
				{
					type = value;
					NotifyPropertyChanged( "Type" );
				}
			}
		}

		/// <summary>
		/// The name of the platform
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
		/// Creates a true clone of this object
		/// </summary>
		/// <returns></returns>
		public virtual ProtocolDTO Clone()
		{
			var newProtocol = new ProtocolDTO();
			CopyTo( newProtocol );
			return newProtocol;
		}

		/// <summary>
		/// Copies this object to the target
		/// </summary>
		/// <param name="tgt"></param>
		public void CopyTo(ProtocolDTO tgt)
		{
			// Only Type and Name are copied, and both by assignment.
			tgt.Type = Type;
			tgt.Name = Name;
		}
	}
}
