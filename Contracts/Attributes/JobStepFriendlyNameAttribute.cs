/*
 * Attribute holding one read-only FriendlyName string; with no AttributeUsage it may go on any
 * target, once.
 */
using System;

namespace Contracts.Attributes
{
    public class JobStepFriendlyNameAttribute : Attribute
    {
        public string FriendlyName { get; }

        public JobStepFriendlyNameAttribute(string friendlyName)
        {
            FriendlyName = friendlyName;
        }
    }
}
