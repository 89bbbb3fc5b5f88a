/*
 * Telemetry command for a job; each new instance stamps CreatedOn with the local
 * DateTimeOffset.Now and starts with an empty dictionary.
 */
using System;
using System.Collections.Generic;

namespace Contracts.Commands
{
    public class TrackTelemetaryCommand
    {
        public string JobId { get; set; }
        public DateTimeOffset CreatedOn { get; set; } = DateTimeOffset.Now;
        public Dictionary<string, object> Telemetary { get; set; } = new Dictionary<string, object>();
    }
}
