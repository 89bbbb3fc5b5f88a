/*
 * Fills the still-null readable and writable properties of a target object from same-named,
 * non-null properties of a source, going through JSON when the two runtime types differ.
 * Properties are matched by name only, and a target property that already holds a value is left as
 * it is. Non-nullable value-type properties are never copied, because their current value is never
 * null.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Common
{
    public static partial class ObjectExtensions
    {
        public static void CopyValuesFrom<T>(this T target, object source, bool throwException = false)
        {
            if (source == null)
            {
                return;
            }

            // A source of another type is serialized and read back as the target's type, so its
            // JSON names map onto the target's properties; a string or primitive source is read
            // back without a target type.
            if (source.GetType() != target.GetType())
            {
                var serialized = JsonConvert.SerializeObject(source);

                if (source is string || source.GetType().GetTypeInfo().IsPrimitive)
                {
                    source = JsonConvert.DeserializeObject(serialized);
                }
                else
                {
                    source = JsonConvert.DeserializeObject(serialized, target.GetType());
                }
            }

            var sourceProperties = source.GetType().GetProperties()
               .Where(prop => prop.CanRead);

            var targetProperties = target.GetType().GetProperties()
               .Where(prop => prop.CanRead && prop.CanWrite);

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

                    var existingValue = templateProp.GetValue(target, null);

                    // Only null target values are replaced, so calling this twice with different
                    // sources keeps the first non-null value each property received.
                    if (existingValue != null)
                    {
                        continue;
                    }

                    var templatePropValue = prop.GetValue(source, null);

                    if (templatePropValue != null)
                    {
                        templateProp.SetValue(target, templatePropValue, null);
                    }
                }
                catch (Exception)
                {
                    // Each property is copied on its own; a failure on one is skipped and the loop
                    // moves on unless throwException is set.
                    if (throwException)
                    {
                        throw;
                    }
                }
            }
        }
    }
}
