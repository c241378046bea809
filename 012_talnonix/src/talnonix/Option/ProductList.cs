/*
 * Fetches product lists from the web service. GetOptions loads the proxy and identification from
 * the base Option and builds a get_product_lists request, which carries the customer type only if
 * one was set. It returns the result array, and Get casts that to wsws_product_list[].
 */
using System;
using norletra.Util.MessageInterceptor;

namespace talnonix.Option {
    public class ProductList : Option {

        private bool _customerTypeSpecified = false;
        private PostWebstamp.get_product_lists_request_customer_type _customerType;


        public PostWebstamp.get_product_lists_request_customer_type CustomerType {
            get { return _customerType; }
            set {
                _customerType = value;
                // Setting the type also flags it as specified, so the serializer sends
                // customer_type; until then the element is left out of the request.
                _customerTypeSpecified = true;
            }
        }

        public double CustomerTypeNumber {
            get { return (int)CustomerType; }
            // Fractional values truncate, so 1.9 becomes 1, which is gk; 0 is pk.
            set { CustomerType = (PostWebstamp.get_product_lists_request_customer_type)(int)value; }
        }



        public override object[] GetOptions() {
            LoadProxy();
            LoadIdentification();

            talnonix.PostWebstamp.get_product_lists_request request = new talnonix.PostWebstamp.get_product_lists_request();
            request.identification = identification;
            request.customer_typeSpecified = _customerTypeSpecified;
            request.customer_type = _customerType;

            PostWebstamp.get_product_listsRequest getProductListsRequest = new PostWebstamp.get_product_listsRequest(request);

            try {
                PostWebstamp.get_product_listsResponse response = Proxy.get_product_lists(getProductListsRequest);
                return response.get_product_listsResult;
            } catch (Exception e) {
                throw e;
            }
        }

        public PostWebstamp.wsws_product_list[] Get() {
            // as yields null when the result is not a wsws_product_list array.
            return GetOptions() as PostWebstamp.wsws_product_list[];
        }

    }
}
