/*
 * Repeatable property attribute pairing a Type with string arguments, kept as a List copied from
 * the params array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Contracts.Attributes
{

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class JobPropertyNameBindingForStepAttribute : Attribute
    {
        public Type Type { get; }
        public List<string> StringFromatArguments { get; }

        public JobPropertyNameBindingForStepAttribute(Type type, params string[] stringFromatArguments)
        {
            Type = type;
            // With no trailing arguments, the list is empty.
            StringFromatArguments = stringFromatArguments.ToList();
        }

    }

}
