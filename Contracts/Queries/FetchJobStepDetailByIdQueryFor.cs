/*
 * Query by string id for a step detail of type T, limited to JobStepDetailModel subtypes, with a
 * step type and an Offline flag.
 */
using Common.Data;
using Contracts.Enumerations.Mobile;
using Contracts.Models.Mobile;
using System;

namespace Contracts.Queries
{
    public class FetchJobStepDetailByIdQueryFor<T> : IdentityModel<string>, IOffline where T : JobStepDetailModel
    {
        public JobStepType Type { get; set; }
        public bool Offline { get; set; }
    }
}
