using System;
using System.Threading.Tasks;
using Common;
using Common.Forms;
using Common.Queries;
using Contracts.Queries;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Shiny.Locations;
using Xamarin.Essentials;
using Device = Common.Forms.Device;

namespace Mobile.Handlers.Queries
{
    /// <summary>
    /// Answers the location query two ways: as an invariant-culture "lat,lon" string, or as a
    /// Position built from that same string.
    /// </summary>
    public class FetchLocationQueryHandler : IQueryHandlerAsync<FetchLocationQuery, string>,
                                             IQueryHandlerAsync<FetchLocationQuery, Position>
    {
        public async Task<string> HandleAsync(FetchLocationQuery query)
        {
            try
            {
                // The location request runs on the main thread; the string it produces, or null,
                // is passed back to the caller.
                return await Device.BeginInvokeOnMainThreadAsync<string>( async () => {
                    var request = new GeolocationRequest(GeolocationAccuracy.High);

                    // simple int so can set a breakpoint review, otherwise convert to TimeSpan
                    var timeoutMilliseconds = 10000;

                    var getLocationTask = Geolocation.GetLocationAsync(request);

                    // Waits at most 10 seconds for a fix. If the delay finishes first, or no
                    // location comes back, the result is null; the location task is not cancelled
                    // and keeps running.
                    if (await Task.WhenAny(getLocationTask, Task.Delay(timeoutMilliseconds)) == getLocationTask && getLocationTask.Result != null)
                    {
                        var location = getLocationTask.Result;

                        // Invariant culture keeps the decimal point as '.', so the ',' separator
                        // stays unambiguous, e.g. "-33.9,18.4".
                        return $"{location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                    }
                    return null;
                });
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center and then rethrown, so callers still see the
                // failure.
                Crashes.TrackError(ex);
                throw;
            }


        }

        async Task<Position> IQueryHandlerAsync<FetchLocationQuery, Position>.HandleAsync(FetchLocationQuery query)
        {
            var result = await HandleAsync(query);
            // A timeout or no location gives null here rather than a Position.
            if(string.IsNullOrWhiteSpace(result))
            {
                return null;
            }

            // Splits on the single comma written above, parsing with the same invariant culture
            // that formatted it.
            return new Position(double.Parse(result.Split(',')[0], System.Globalization.CultureInfo.InvariantCulture),
                        double.Parse(result.Split(',')[1], System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
