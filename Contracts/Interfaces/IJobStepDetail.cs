/*
 * Base contract that every step detail interface here extends, identified through both
 * IIdentityModel forms, with order, title, completion, deletion, timing and GPS fields.
 */
using System;
using Common.Data;
using Contracts.Enumerations.Mobile;

// ReSharper disable once CheckNamespace

namespace Contracts.Interfaces
{
    public interface IJobStepDetail : IIdentityModel<string>, IIdentityModel
    {
        int Order { get; set; }
        string Title { get; set; }
        bool Completed { get; set; }
        JobStepType Type { get; set; }
        string Name { get; set; }
        string Comment { get; set; }
        bool Deleted { get; set; }
        DateTimeOffset LastUpdated { get; set; }
        /// <summary>
        /// Nullable, unlike LastUpdated, so a step with no completion date holds null.
        /// </summary>
        DateTime? CompletedDate { get; set; }
        string DeviceGpsLocation { get; set; }
        System.Type ResolvedType { get; set; }
    }
}
