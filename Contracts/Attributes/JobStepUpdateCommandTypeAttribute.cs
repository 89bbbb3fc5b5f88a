/*
 * Attribute storing a Type in UpdateCommandType; no AttributeUsage is declared, so any target may
 * carry it once.
 */
using System;
using Contracts.Commands;

namespace Contracts.Attributes
{
    public class JobStepUpdateCommandTypeAttribute : Attribute
    {
        public Type UpdateCommandType { get; }

        public JobStepUpdateCommandTypeAttribute(Type updateCommandType) 
        {            
            UpdateCommandType = updateCommandType;            
        }
    }
}
