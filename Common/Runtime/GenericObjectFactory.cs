/*
 * Reflection helpers: Create closes an open generic type and calls the constructor matching the
 * given arguments, and InvokeMethod calls a public method chosen by the runtime types of its
 * arguments, so those arguments must be non-null.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Common.Runtime
{
    public static class GenericObjectFactory
    {
        public static object Create(Type genericType, Type[] typeArguments, params object[] constructorParameters)
        {
            var type = genericType.MakeGenericType(typeArguments);
            return Activator.CreateInstance(type, constructorParameters);
        }

        public static T InvokeMethod<T>(this object instance, string method, params object[] arguments)
        {
            return (T) instance.GetType().GetRuntimeMethod(method, arguments.Select(x => x.GetType()).ToArray()).Invoke(instance,  arguments);
        }
    }
}
