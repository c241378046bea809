/*
 * Policy assertion that puts an EivFilter on the client side of a WSE pipeline, keyed on one file
 * name; the service side gets no filters.
 */
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;

namespace Ch.Brirelio.Transmitter {
    internal class EivAssertion : PolicyAssertion {
        private readonly string filename;

        public EivAssertion(string filename) {
            this.filename = filename;
        }

        /// <summary>
        /// Incoming responses use the stored name plus "_Response.xml", e.g. "decl.xml" becomes
        /// "decl.xml_Response.xml", while outgoing requests use the name unchanged.
        /// </summary>
        public override SoapFilter CreateClientInputFilter(Microsoft.Web.Services3.Design.FilterCreationContext context) {
            return new EivFilter(this.filename + "_Response.xml");
        }

        public override SoapFilter CreateClientOutputFilter(Microsoft.Web.Services3.Design.FilterCreationContext context) {
            return new EivFilter(this.filename);
        }

        public override SoapFilter CreateServiceInputFilter(FilterCreationContext context) {
            return null;
        }
        public override SoapFilter CreateServiceOutputFilter(FilterCreationContext context) {
            return null;
        }
    }
}
