/*
 * Extends Simple Injector's collection registrator: it finds the types in the given assemblies
 * that implement the service type and appends each one to the collection with the given lifestyle.
 */
using System;
using System.Linq;
using System.Reflection;
using SimpleInjector;

namespace Mobile
{
    public static class CollectionRegistrationExtensions
    {
        public static void Register(this ContainerCollectionRegistrator collection, Type serviceType, Assembly[] assemblies, Lifestyle lifeStyle)
        {
            var serviceTypes = collection.Container.GetTypesToRegister(serviceType, assemblies).Select(x => x.GetTypeInfo().AsType());

            foreach (var implementationType in serviceTypes)
            {
                collection.Append(serviceType, implementationType, lifeStyle);
            }
        }
    }
}
