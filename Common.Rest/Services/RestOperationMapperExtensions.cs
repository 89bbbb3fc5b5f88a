/*
 * Builds and reads a table that maps a request type to a mapper producing its relative path and
 * HTTP verb. Each Map method writes map[typeof(T)], so a later mapping for the same type replaces
 * an earlier one; the exception is the update step in the four-type MapCreateUpdateQuery. Every
 * Map method returns the same dictionary for chaining. Overloads taking a string use one fixed
 * path; overloads taking a function compute the path from each instance when the operation is
 * resolved. ResolveOperationAsync looks up an object's exact type and binds the resulting part to
 * a base URI.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using queries = Common.Queries;

namespace Common.Services
{
    public static class RestOperationMapperExtensions
    {
        #region Combination maps

        /// <summary>
        /// For resource "orders", a delete command with Id 5 maps to DELETE "orders/5".
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapCreateUpdateQueryDelete<TCreateCommand, TUpdateCommand, TQuery, TDeleteCommand, TModel>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
            where TUpdateCommand : Data.IIdentityModel
            where TDeleteCommand : Data.IIdentityModel
        {
            // Adds POST "orders", PUT "orders/{Id}", GET "orders" for TQuery and GET "orders/{Id}"
            // for fetch-by-id.
            map.MapCreateUpdateQuery<TCreateCommand, TUpdateCommand, TQuery, TModel>(resource);

            map.MapDelete<TDeleteCommand>(args => $"{resource}/{args.Id}");

            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapCreateUpdateQuery<TCreateCommand, TUpdateCommand, TQuery, TModel>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
            where TUpdateCommand : Data.IIdentityModel
        {
            map.MapPost<TCreateCommand>(resource);

            // This is the only mapping that keeps an existing entry: if TUpdateCommand equals
            // TCreateCommand, the POST just added stays, and an update mapping made beforehand
            // also survives.
            if(false == map.ContainsKey(typeof(TUpdateCommand)))
            {
                map.MapPut<TUpdateCommand>(args => $"{resource}/{args.Id}");
            }            
            
            map.MapGet<TQuery>(resource);
            // The fetch-by-id key is closed over TModel, so each model type gets its own entry
            // rather than colliding across resources.
            map.MapGet<queries::FetchByIdQueryFor<TModel>>(args => $"{resource}/{args.Id}");

            return map;
        }

        /// <summary>
        /// One command type serves both create and update and is always POSTed to the bare
        /// resource; with no Id path there is no IIdentityModel constraint.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapCreateUpdateQuery<TCreateUpdateCommand, TQuery, TModel>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TCreateUpdateCommand)] = new DelegatedRestOperationPartMapper<TCreateUpdateCommand>(args => RestOperationPart.Post(resource));

            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Get(resource));

            map[typeof(queries::FetchByIdQueryFor<TModel>)] = new DelegatedRestOperationPartMapper<queries::FetchByIdQueryFor<TModel>>(args => RestOperationPart.Get($"{resource}/{args.Id}"));

            return map;
        }
        #endregion

        #region OPTIONS
        /// <summary>
        /// The path is fixed, so every instance of TQuery yields the same OPTIONS part.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapOptions<TQuery>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Options(resource));
            return map;
        }

        /// <summary>
        /// resourceCreator runs on every resolution with the instance cast to TQuery, e.g. q =&gt;
        /// $"orders/{q.Id}".
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapOptions<TQuery>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TQuery, string> resourceCreator)
        {
            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Options(resourceCreator(args)));
            return map;
        }
        #endregion

        #region PATCH
        /// <summary>
        /// PATCH mappings follow the same overwrite rule as all other verbs.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapPatch<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Patch(resource));
            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapPatch<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TCommand, string> resourceCreator)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Patch(resourceCreator(args)));
            return map;
        }
        #endregion

        #region HEAD
        /// <summary>
        /// HEAD is keyed by query type like GET.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapHead<TQuery>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Head(resource));
            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapHead<TQuery>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TQuery, string> resourceCreator)
        {
            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Head(resourceCreator(args)));
            return map;
        }
        #endregion

        #region DELETE
        /// <summary>
        /// Overwrites any mapping already registered for TCommand.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapDelete<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Delete(resource));
            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapDelete<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TCommand, string> resourceCreator)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Delete(resourceCreator(args)));
            return map;
        }
        #endregion

        #region PUT
        /// <summary>
        /// The fixed-path form suits commands whose target is not identified by the instance.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapPut<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Put(resource));
            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapPut<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TCommand, string> resourceCreator)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Put(resourceCreator(args)));
            return map;
        }
        #endregion

        #region POST
        /// <summary>
        /// Also used by MapCreateUpdateQuery for the create command.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapPost<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Post(resource));
            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapPost<TCommand>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TCommand, string> resourceCreator)
        {
            map[typeof(TCommand)] = new DelegatedRestOperationPartMapper<TCommand>(args => RestOperationPart.Post(resourceCreator(args)));
            return map;
        }
        #endregion

        #region GET
        /// <summary>
        /// Also used by MapCreateUpdateQuery for the list query.
        /// </summary>
        public static IDictionary<Type, IRestOperationPartMapper> MapGet<TQuery>(this IDictionary<Type, IRestOperationPartMapper> map, string resource)
        {
            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Get(resource));
            return map;
        }

        public static IDictionary<Type, IRestOperationPartMapper> MapGet<TQuery>(this IDictionary<Type, IRestOperationPartMapper> map, Func<TQuery, string> resourceCreator)
        {
            map[typeof(TQuery)] = new DelegatedRestOperationPartMapper<TQuery>(args => RestOperationPart.Get(resourceCreator(args)));
            return map;
        }
        #endregion

        /// <summary>
        /// Returns null when the type is unmapped, otherwise the part bound to baseUri; obj must
        /// not be null, because GetType is called on it.
        /// </summary>
        public static async Task<RestOperation> ResolveOperationAsync(this IDictionary<Type, IRestOperationPartMapper> map, Uri baseUri, object obj)
        {
            Type objectType = null;
            // A Type argument is used directly as the lookup key instead of its runtime type.
            if(obj is Type type)
            {
                objectType = type;
            }
            else
            {
                objectType = obj.GetType();
            }

            // Lookup is by exact type, so a subclass of a mapped type is not found.
            if (map.ContainsKey(objectType))
            {
                // Asks the mapper for the relative part using obj itself, then resolves that path
                // against baseUri.
                return (await map[objectType].GetOperationPartAsync(obj)).AsOperation(baseUri);
            }

            return null;
        }
    }
}
