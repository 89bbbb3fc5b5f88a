/*
 * Paged query with job ids and an optional update cutoff; JobIds starts as an empty list, not
 * null.
 */
using Common.Queries;
using System;
using System.Collections.Generic;

namespace Contracts.Queries
{
    public class JobStepDetailListQuery : PagedQuery
    {
        public IEnumerable<string> JobIds { get; set; } = new List<string>();
        public DateTimeOffset? LastUpdatedSince { get; set; }
    }
}
