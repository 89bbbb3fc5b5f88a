/*
 * Holds the client id and base address for a notification hub REST API.
 */
using System;

namespace Contracts.Models
{
    public class NotificationHubRestApiConfigurationModel
    {
        public string ClientId { get; set; }
        public Uri BaseUri { get; set; }
    }
}
