/*
 * Mirrors CopyValuesFrom with the roles swapped: the extended object is the source, and each null
 * readable and writable property of target receives the same-named non-null value from it.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Common
{
    public static partial class ObjectExtensions
    {
        public static void CopyValuesTo<T>(this T source, object target, bool throwException = false) where T : class
        {
            object sourceObject = source;

            // When the types differ, the source is round-tripped through JSON into target's type,
            // with no special case for strings or primitives, so the lookups below read from an
            // object of target's type.
            if (source.GetType() != target.GetType())
            {
                var serialized = JsonConvert.SerializeObject(source);
                sourceObject = JsonConvert.DeserializeObject(serialized, target.GetType());
            }

            var sourceProperties = sourceObject.GetType().GetProperties()
                .Where(prop => prop.CanRead);

            var targetProperties = target.GetType().GetProperties()
                .Where(prop => (prop.CanRead && prop.CanWrite));

            foreach (var prop in sourceProperties)
            {
                try
                {
                    var templateProp = targetProperties
                        .FirstOrDefault(x => x.Name == prop.Name);

                    if (templateProp == null)
                    {
                        continue;
                    }

                    // Only properties still null on target are filled; existing values, including
                    // any non-nullable value-type property, are kept.
                    var existingValue = templateProp.GetValue(target, null);

                    if (existingValue != null)
                    {
                        continue;
                    }

                    var templatePropValue = prop.GetValue(sourceObject, null);

                    if (templatePropValue != null)
                    {
                        templateProp.SetValue(target, templatePropValue, null);
                    }
                }
                catch (Exception)
                {
                    // Per-property errors are swallowed unless throwException is true.
                    if (throwException)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
