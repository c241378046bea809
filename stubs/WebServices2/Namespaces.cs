// The yellowworld client (019) imports these two namespaces of Microsoft.Web.Services2 and calls
// nothing in them; each holds one empty type so that the imports resolve.
namespace Microsoft.Web.Services2.Referral
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Web.Services2.Policy
{
    internal static class NamespaceMarker
    {
    }
}
