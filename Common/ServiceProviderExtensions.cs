/*
 * Creates instances of types that need not be registered themselves, filling constructor arguments
 * from an IServiceProvider. AsSelf orders public constructors from most to fewest parameters, and
 * ResolveParameters picks the first one whose parameters all resolve to non-null services. The
 * object is then built with those arguments.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Common
{
    public static class ServiceProviderExtensions
    {
        #region Instance Methods

        public static TService AsSelf<TService>(this IServiceProvider serviceProvider)
        {
            return (TService)serviceProvider.AsSelf(typeof(TService));
        }

        public static object AsSelf(this IServiceProvider serviceProvider, Type serviceType)
        {
            var parameterInfos = serviceType.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Select(o => o.GetParameters()).ToArray().OrderByDescending(o => o.Length).ToArray();

            // A type with no public constructor, or none whose parameters all resolve, gives null;
            // a public parameterless constructor always succeeds because it needs nothing.
            if (parameterInfos.Any() == false)
            {
                return null;
            }

            var parameters = ResolveParameters(serviceProvider, parameterInfos);

            if (parameters == null)
            {
                return null;
            }

            return Activator.CreateInstance(serviceType, parameters);
        }

        private static object[] ResolveParameters(IServiceProvider resolver, System.Reflection.ParameterInfo[][] constructors)
        {
            foreach (var constructor in constructors)
            {
                bool haveAllParameters = true;

                var parameters = new object[constructor.Length];
                var i = 0;

                foreach (var parameter in constructor)
                {
                    var component = resolver.GetService(parameter.ParameterType);

                    parameters[i++] = component;

                    // One unresolved parameter abandons this constructor and moves to the next
                    // shorter one. With constructors (ILogger, IRepo) and (ILogger), an
                    // unregistered IRepo falls back to the one-argument form.
                    if (component == null)
                    {
                        haveAllParameters = false;
                        break;
                    }
                }

                if (haveAllParameters)
                {
                    return parameters;
                }
            }

            return null;
        }

        #endregion Instance Methods
    }
}
