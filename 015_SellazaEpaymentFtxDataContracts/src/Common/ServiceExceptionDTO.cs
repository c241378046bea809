using System.Runtime.Serialization;

namespace Sellaza.Epayment.Common.DataContracts
{
    /// <summary>
    /// The fault detail that the services send when an operation fails.
    /// </summary>
    [DataContract]
    public class ServiceExceptionDTO
    {
        [DataMember]
        public string Message { get; set; }
    }
}
