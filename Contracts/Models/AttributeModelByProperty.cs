/*
 * Pairs an attribute instance of type T with the type it was read from and the name of the
 * property that carries it.
 */
using System;

namespace Contracts.Models
{
    public class AttributeModelByProperty<T>
    {
        public AttributeModelByProperty(Type type, string propertyName, T attribute)
        {
            Type = type;
            PropertyName = propertyName;
            Attribute = attribute;
        }

        public Type Type { get; set; }
        public string PropertyName { get; }
        public T Attribute { get; }
    }
}
