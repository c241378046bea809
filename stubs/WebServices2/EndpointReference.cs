// Stand-in for the WSE 2.0 endpoint reference (Microsoft.Web.Services2): the logical address of a
// service, written as wsa:To, and the Via address that the request is posted to.
using System;

namespace Microsoft.Web.Services2.Addressing
{
    public class EndpointReference
    {
        public EndpointReference(Uri address)
        {
            Address = address;
        }

        internal Uri Address { get; private set; }

        public Uri Via { get; set; }
    }
}
