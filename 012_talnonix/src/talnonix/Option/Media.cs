/*
 * Asks the web service for its media list. LoadProxy and LoadIdentification run first because they
 * set the proxy and fill the identification sent with the request, and the result array is
 * returned.
 */
namespace talnonix.Option
{
    using talnonix.PostWebstamp;
    using talnonix.Util;
    using System;

    public class Media : Option
    {
        public override object[] GetOptions()
        {
            LoadProxy();
            LoadIdentification();

            get_medias_request medias = new get_medias_request();
            medias.identification = identification;

            get_mediasRequest request = new get_mediasRequest(medias);
            try
            {
                get_mediasResponse response = Proxy.get_medias(request);
                return response.get_mediasResult;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        new public wsws_media[] Get() {
            // The as cast yields null if the result is not a wsws_media[].
            return GetOptions() as wsws_media[];
        }
    }
}
