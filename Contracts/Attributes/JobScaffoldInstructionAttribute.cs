/*
 * Repeatable class attribute tying a JobType to a step type that comes before and, optionally, one
 * that follows; FollowingStepType stays null when it is omitted.
 */
using System;
using Contracts.Enumerations;

namespace Contracts.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class JobScaffoldInstructionAttribute : Attribute
    {
        public JobType JobType { get; }
        public Type PreseedingStepType { get; }
        public Type FollowingStepType { get; }

        public JobScaffoldInstructionAttribute(JobType jobType, Type preseedingStepType, Type followingStepType = null)
        {
            JobType = jobType;
            PreseedingStepType = preseedingStepType;
            FollowingStepType = followingStepType;
        }
    }
}
