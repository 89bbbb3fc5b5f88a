/*
 * Class-only attribute, allowed once per class, that tags the class with one JobStepType value.
 */
using System;
using Contracts.Enumerations.Mobile;

namespace Contracts.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class JobStepTypeAttribute : Attribute {
        public JobStepType Type { get; }

        public JobStepTypeAttribute(JobStepType type)
        {            
            Type = type;            
        }
    }
}
