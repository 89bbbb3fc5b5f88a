using System;
using Common.Services;

namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Scheme and port left null keep those parts of BaseUri for the status check.
    /// </summary>
    public class RestApiIsOnlineConfiguration
    {
        public string IsOnlinePollingIntervalScheme { get; set; }

        public int? IsOnlinePollingIntervalPort { get; set; }

        /// <summary>
        /// Gets or sets the time span before polling occurs. Default is 1 second.
        /// </summary>
        public TimeSpan IsOnlinePollingStartIn { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Gets or sets the timespan between polling to check when the Web service is online. Default is 5 seconds.
        /// </summary>
        public TimeSpan IsOnlinePollingInterval { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Default probe is a HEAD request to the "status" path under BaseUri.
        /// </summary>
        public RestOperationPart IsOnlinePollingIntervalOperationPart { get; set; } = new RestOperationPart("status", "HEAD");
    }
}
