/*
 * Fetches pickup dates from the web service with the same steps as the other options: load the
 * proxy, fill the identification, wrap it in a request and return the result array.
 */
namespace talnonix.Option
{
    using talnonix.PostWebstamp;
    using talnonix.Util;
    using System;

    public class PickupDate : Option
    {
        public override object[] GetOptions()
        {
            // LoadProxy comes first because Proxy is assigned there.
            LoadProxy();
            LoadIdentification();

            get_pickup_dates_request pickup_dates = new get_pickup_dates_request();

            pickup_dates.identification = identification;

            get_pickup_datesRequest request = new get_pickup_datesRequest(pickup_dates);
            try
            {
                get_pickup_datesResponse response = Proxy.get_pickup_dates(request);
                return response.get_pickup_datesResult;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        new public wsws_pickup_date[] Get() {
            // Returns null when the array is not a wsws_pickup_date[].
            return GetOptions() as wsws_pickup_date[];
        }
    }
}
