/*
 * Paged job list query with an optional LastUpdatedSince cutoff and an Offline flag.
 */
using Common.Queries;
using Contracts.Models.Mobile;
using System;

namespace Contracts.Queries
{
    public class JobListQuery : PagedQuery, ILastUpdatedSince, IOffline
    {
        public DateTimeOffset? LastUpdatedSince { get; set; }
        public bool Offline { get; set; }
    }
}
