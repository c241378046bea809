/*
 * Fetches the zones list from the web service: the proxy and identification are loaded, the
 * identification is wrapped in a zones request, and the response's result array is returned.
 */
namespace talnonix.Option
{
    using talnonix.PostWebstamp;
    using talnonix.Util;
    using System;

    public class Zone : Option
    {
        public override object[] GetOptions()
        {
            LoadProxy();
            LoadIdentification();

            get_zones_request zone = new get_zones_request();
            zone.identification = identification;

            get_zonesRequest request = new get_zonesRequest(zone);
            try
            {
                get_zonesResponse response = Proxy.get_zones(request);
                return response.get_zonesResult;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        new public wsws_zone[] Get()
        {
            // Null comes back if the result is not a wsws_zone[].
            return GetOptions() as wsws_zone[];
        }
    }
}
