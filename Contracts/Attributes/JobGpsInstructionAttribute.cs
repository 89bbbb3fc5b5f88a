/*
 * Attribute a class can carry several times, each naming a latitude property and a longitude
 * property by string plus an Order number; subclasses don't inherit it.
 */
using System;

namespace Contracts.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class JobGpsInstructionAttribute : Attribute
    {
        public string LatPropertyName { get; }
        public string LongPropertyName { get; }
        public int Order { get; }

        public JobGpsInstructionAttribute(string latPropertyName, string longPropertyName, int order = 0)
        {
            LatPropertyName = latPropertyName;
            LongPropertyName = longPropertyName;
            Order = order;
        }
    }
}
