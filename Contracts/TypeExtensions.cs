/*
 * Reflection helpers that read attributes of type T from types or from their public properties and
 * wrap each match in a model recording where it was found. They look only at attributes declared
 * directly on the member, not inherited ones. An optional filter drops attributes before wrapping.
 * The single-type method keeps every match, the type-list method keeps only the first match per
 * type, and the property method keeps every match on every property. The list-based methods do all
 * their work synchronously and return a Task that has already completed.
 */
using Contracts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Contracts
{
    public static class TypeExtensions
    {
        public static IEnumerable<AttributeModelByType<T>> GetTypeAttributes<T>(this Type type, Func<T, bool> filter = null)
        {
            var listOfAttributesModel = new List<AttributeModelByType<T>>();

            // Passing false to GetCustomAttributes skips attributes inherited from base types; the
            // Where passes only non-null items that are T.
            var attributes = type.GetCustomAttributes(typeof(T), false)
                .Where(x => x != null && x is T)
                .Select(x => (T)x);

            if (filter != null)
                attributes = attributes.Where(filter);

            // With no matches, nothing is added and an empty list is returned, never null.
            if (attributes.Any())
                listOfAttributesModel.AddRange(attributes.Select(x => new AttributeModelByType<T>(type, x)));

            return listOfAttributesModel;
        }

        public static Task<IEnumerable<AttributeModelByType<T>>> GetTypeAttributes<T>
            (this IEnumerable<Type> types, Func<T, bool> filter = null)
        {
            var result = new List<AttributeModelByType<T>>();

            types.ToList().ForEach(type =>
            {
                var attributes = type.GetCustomAttributes(typeof(T), false)
                .Where(x => x != null && (x is T))
                .Select(x => (T)x);

                if (filter != null)
                    attributes = attributes.Where(filter);

                // Only the first match per type is kept, so a type with two matching attributes
                // yields one model.
                if (attributes.Any())
                    result.Add(new AttributeModelByType<T>(type, attributes.FirstOrDefault()));
            });

            // The list is complete here; the Task defers no work.
            return Task.FromResult(result.AsEnumerable());
        }

        public static Task<IEnumerable<AttributeModelByProperty<T>>> GetTypePropertyAttributes<T>
            (this IEnumerable<Type> types, Func<T, bool> filter = null)
        {
            var result = new List<AttributeModelByProperty<T>>();

            types.ToList().ForEach(type =>
            {
                // GetProperties with no arguments returns public instance and static properties
                // only.
                type.GetProperties().ToList().ForEach(p =>
                {
                    var attributes = p.GetCustomAttributes(typeof(T), false)
                    .Where(x => x != null && x is T)
                    .Select(x => (T)x);

                    if (filter != null)
                        attributes = attributes.Where(filter);

                    if (attributes.Any())
                        result.AddRange(attributes.Select(x => new AttributeModelByProperty<T>(type, p.Name, x)).ToList());
                });
            });

            return Task.FromResult(result.AsEnumerable());
        }
    }
}
