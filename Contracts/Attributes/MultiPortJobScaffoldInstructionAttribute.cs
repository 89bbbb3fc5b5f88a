/*
 * Repeatable class attribute describing, for one JobType, a branching step type, a terminating
 * step type and a repeating set of step types given as trailing params.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Enumerations;

namespace Contracts.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MultiPortJobScaffoldInstructionAttribute : Attribute
    {
        public JobType JobType { get; }
        public List<Type> RepeatingSet { get; }
        public Type BranchingType { get; }
        public Type TerminatingType { get; }

        public MultiPortJobScaffoldInstructionAttribute(
          JobType jobType,
          Type branchingType,
          Type terminatingType,
          params Type[] repeatingSet)
        {
            JobType = jobType;
            // The params array is copied into a List, so passing no trailing types gives an empty
            // RepeatingSet.
            RepeatingSet = repeatingSet.ToList();
            BranchingType = branchingType;
            TerminatingType = terminatingType;
        }
    }
}
