/*
 * Pairs an attribute instance of type T with the type it was read from; both are fixed at
 * construction.
 */
using System;

namespace Contracts.Models
{
    public class AttributeModelByType<T>
    {
        public AttributeModelByType(Type propertyType, T attribute)
        {
            PropertyType = propertyType;
            Attribute = attribute;
        }
        public Type PropertyType { get; }
        public T Attribute { get; }
    }
}
