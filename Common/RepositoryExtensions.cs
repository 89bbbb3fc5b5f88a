using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Common.Collections;
using Common.Data;
using Common.Queries;
using LinqKit;
using LinqKit.Core;

namespace Common
{
    /// <summary>
    /// Provides extensions to simplify access to <see cref="IReadRepository{T}"/> query methods.
    /// </summary>
	public static class RepositoryExtensions
	{
        /// <summary>
        /// Creates an <typeparamref name="T"/> query expression to be used in repository methods to query data.
        /// </summary>
        public static Expression<Func<T, bool>> CreateCriteria<T>(this IReadRepository<T> repository)
        {
            // This is a match-all predicate that serves as a starting point for composing further
            // conditions.
            return repository.CreateCriteria(x => true);
        }

        /// <summary>
        /// Creates an <typeparamref name="T"/> query expression to be used in repository methods to query data.
        /// </summary>
        public static Expression<Func<T, bool>> CreateCriteria<T>(this IReadRepository<T> repository, Expression<Func<T, bool>> expression)
        {
            // The expression is returned unchanged; the repository argument only lets the compiler
            // infer T.
            return expression;
        }

        /// <summary>
        /// Queries repository data using the specified query expression..
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> GetList<T>(this IReadRepository<T> repository, Expression<Func<T, bool>> criteria)
        {
            // AsExpandable lets LinqKit expand any Invoke calls inside the criteria before the
            // provider sees them.
            return repository.GetList(q => q.AsExpandable().Where(criteria));
        }

        /// <summary>
        /// Queries repository data using the specified query expression..
        /// </summary>
        public static Task<System.Collections.Generic.IEnumerable<T>> GetListAsync<T>(this IReadRepository<T> repository, Expression<Func<T, bool>> criteria)
        {
            return repository.GetListAsync(q => q.AsExpandable().Where(criteria));
        }

        /// <summary>
        /// Gets all data in the repository.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> GetList<T>(this IReadRepository<T> repository)
        {
            // The identity criteria return every item through the repository's own GetList.
            return repository.GetList(q => q);
        }

        /// <summary>
        /// Gets all data in the repository.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<T>> GetListAsync<T>(this IReadRepository<T> repository)
        {
            return await repository.GetListAsync(q => q);
        }

        /// <summary>
        /// Gets all data in the repository and creates an <see cref="IQueryable{T}"/> object around the data.
        /// </summary>
        public static IQueryable<T> AsQueryable<T>(this IReadRepository<T> repository)
        {
            // All data is loaded first, and the query then runs in memory over the loaded list
            // rather than in the repository.
            return repository.GetList().AsQueryable().AsExpandable();
        }

        /// <summary>
        /// Gets all data in the repository and creates an <see cref="IQueryable{T}"/> object around the data.
        /// </summary>
        public static async Task<IQueryable<T>> AsQueryableAsync<T>(this IReadRepository<T> repository)
        {
            // All data is loaded before wrapping; unlike the synchronous version, the result is
            // not made expandable.
            var data = await repository.GetListAsync();
            return data.AsQueryable();
        }

        /// <summary>
        /// Gets an instance of <typeparamref name="T"/> from the repository using the value of the <see cref="IIdentityModel.Id"/> property. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances.
        /// </summary>
        public static async Task<T> GetByIdAsync<T>(this IReadRepository<T> repository, object id) where T : class, IIdentityModel
        {
            // Repositories that implement IDataOptimizedRepository look up the id directly; any
            // other repository loads every item and filters in memory.
            return repository is IDataOptimizedRepository<T> d ? await d.GetByIdAsync(id) :
                (await repository.GetListAsync()).GetById(id);
        }

        /// <summary>
        /// Gets an instance of <typeparamref name="TSource"/> from the repository using the value of the <see cref="IIdentityModel.Id"/> property. ALL data is loaded by this method before performing any operation. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances.
        /// </summary>
        public static async Task<TDestination> GetByIdAsync<TSource, TDestination>(this IReadRepository<TSource> repository, object id, Expression<Func<TSource, TDestination>> projection) where TSource : class, IIdentityModel where TDestination : IIdentityModel
        {
            // On the optimized path the projection is passed through to the repository; otherwise
            // it is applied to the loaded list.
            return repository is IDataOptimizedRepository<TSource> d ? await d.GetByIdAsync(id, projection) :
                (await repository.GetListAsync()).GetById(id, projection);
        }

		/// <summary>
		/// Retreives an instance of <typeparamref name="T"/> from the repository using the value of the <see cref="IIdentityModel.Id"/> property. ALL data is loaded by this method before performing any operation. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances.
		/// </summary>
        public static T GetById<T>(this IReadRepository<T> repository, object id) where T : class, IIdentityModel
        {
            // This is the synchronous counterpart: it takes the optimized lookup when available
            // and otherwise loads the full list.
            return repository is IDataOptimizedRepository<T> d ? d.GetById(id) :
                repository.GetList().GetById(id);
        }

		/// <summary>
		/// Retreives an instance of <typeparamref name="TSource"/> from the repository using the value of the <see cref="IIdentityModel.Id"/> property. ALL data is loaded by this method before performing any operation. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances.
		/// </summary>
        public static TDestination GetById<TSource, TDestination>(this IReadRepository<TSource> repository, object id, Expression<Func<TSource, TDestination>> projection) where TSource : class, IIdentityModel where TDestination : IIdentityModel
        {
            return repository is IDataOptimizedRepository<TSource> d ? d.GetById(id, projection) :
                repository.GetList().GetById(id, projection);
        }

		/// <summary>
		/// Retreives an instance of <typeparamref name="T"/> from the repository using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static async Task<T> GetByIdentifierAsync<T>(this IReadRepository<T> repository, object identifier) where T : class, IUniqueIdentityModel
        {
            // Identifier lookups have no optimized path, so the full list is always loaded.
            return (await repository.GetListAsync()).GetByIdentifier(identifier);
        }

		/// <summary>
		/// Retreives an instance of <typeparamref name="TSource"/> from the repository using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static async Task<TDestination> GetByIdentifierAsync<TSource, TDestination>(this IReadRepository<TSource> repository, object identifier, Expression<Func<TSource, TDestination>> projection) where TSource : class, IUniqueIdentityModel
        {
            return (await repository.GetListAsync()).GetByIdentifier(identifier, projection);
        }

		/// <summary>
		/// Retreives an instance of <typeparamref name="T"/> from the repository using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static T GetByIdentifier<T>(this IReadRepository<T> repository, object identifier) where T : class, IUniqueIdentityModel
        {
            return repository.GetList().GetByIdentifier(identifier);
        }

		/// <summary>
		/// Retreives an instance of <typeparamref name="TSource"/> from the repository using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static TDestination GetByIdentifier<TSource, TDestination>(this IReadRepository<TSource> repository, object identifier, Expression<Func<TSource, TDestination>> projection) where TSource : class, IUniqueIdentityModel
        {
            return repository.GetList().GetByIdentifier(identifier, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="FetchByIdQuery.Id"/> property. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances.
        /// </summary>
        public static async Task<T> GetByIdAsync<T>(this IReadRepository<T> repository, FetchByIdQuery query) where T : class, IIdentityModel
        {
            // This delegates to the id overload, so the optimized path still applies.
            return await repository.GetByIdAsync(query.Id);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="FetchByIdQuery.Id"/> property. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances.
        /// </summary>
        public static async Task<TDestination> GetByIdAsync<TSource, TDestination>(this IReadRepository<TSource> repository, FetchByIdQuery query, Expression<Func<TSource, TDestination>> projection) where TSource : class, IIdentityModel where TDestination : IIdentityModel
        {
            return await repository.GetByIdAsync(query.Id, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="FetchByIdQuery.Id"/> property. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static T GetById<T>(this IReadRepository<T> repository, FetchByIdQuery query) where T : class, IIdentityModel
        {
            return repository.GetById(query.Id);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="FetchByIdQuery.Id"/> property. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static TDestination GetById<TSource, TDestination>(this IReadRepository<TSource> repository, FetchByIdQuery query, Expression<Func<TSource, TDestination>> projection) where TSource : class, IIdentityModel where TDestination : IIdentityModel
        {
            return repository.GetById(query.Id, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="FetchByIdQuery.Id"/> property as the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<T> GetByIdentifierAsync<T>(this IReadRepository<T> repository, FetchByIdQuery query) where T : class, IUniqueIdentityModel
        {
            // The query object itself is passed on, and the collection extension decides how its
            // Id is matched against Identifier.
            return (await repository.GetListAsync()).GetByIdentifier(query);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="FetchByIdQuery.Id"/> property as the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<TDestination> GetByIdentifierAsync<TSource, TDestination>(this IReadRepository<TSource> repository, FetchByIdQuery query, Expression<Func<TSource, TDestination>> projection) where TSource : class, IUniqueIdentityModel
        {
            return (await repository.GetListAsync()).GetByIdentifier(query, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="FetchByIdQuery.Id"/> property as the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static T GetByIdentifier<T>(this IReadRepository<T> repository, FetchByIdQuery query) where T : class, IUniqueIdentityModel
        {
            return repository.GetList().GetByIdentifier(query);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="FetchByIdQuery.Id"/> property as the value of the <see cref="IUniqueIdentityModel.Identifier"/> property. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static TDestination GetByIdentifier<TSource, TDestination>(this IReadRepository<TSource> repository, FetchByIdQuery query, Expression<Func<TSource, TDestination>> projection) where TSource : class, IUniqueIdentityModel
        {
            return repository.GetList().GetByIdentifier(query, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property of the specified <see cref="IUniqueIdentityModel"/> instance. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<T> GetByModelAsync<T>(this IReadRepository<T> repository, IUniqueIdentityModel model) where T : class, IUniqueIdentityModel, new()
        {
            var data = await repository.GetListAsync();
            return data.GetByModel(model);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property of the specified <see cref="IUniqueIdentityModel"/> instance. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<TDestination> GetByModelAsync<TSource, TDestination>(this IReadRepository<TSource> repository, IUniqueIdentityModel model, Expression<Func<TSource, TDestination>> projection) where TSource : class, IUniqueIdentityModel, new()
        {
            var data = await repository.GetListAsync();
            return data.GetByModel(model, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="IIdentityModel.Id"/> property of the specified <see cref="IIdentityModel"/> instance. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<T> GetByModelAsync<T>(this IReadRepository<T> repository, IIdentityModel model) where T : class, IIdentityModel
        {
            // The optimized path looks up by model.Id alone, skipping the full load.
            if (repository is IDataOptimizedRepository<T> dataOptimized)
            {
                return await dataOptimized.GetByIdAsync(model.Id);
            }

            var data = await repository.GetListAsync();
            return data.GetByModel(model);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="IIdentityModel.Id"/> property of the specified <see cref="IIdentityModel"/> instance. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<TDestination> GetByModelAsync<TSource, TDestination>(this IReadRepository<TSource> repository, IIdentityModel model, Expression<Func<TSource, TDestination>> projection) where TSource : class, IIdentityModel where TDestination : IIdentityModel
        {
            if (repository is IDataOptimizedRepository<TSource> dataOptimized)
            {
                return await dataOptimized.GetByIdAsync(model.Id, projection);
            }

            var data = await repository.GetListAsync();
            return data.GetByModel(model, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property of the specified <see cref="IUniqueIdentityModel"/> instance. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static T GetByModel<T>(this IReadRepository<T> repository, IUniqueIdentityModel model) where T : class, IUniqueIdentityModel, new()
        {
            var data = repository.GetList();
            return data.GetByModel(model);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property of the specified <see cref="IUniqueIdentityModel"/> instance. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static TDestination GetByModel<TSource, TDestination>(this IReadRepository<TSource> repository, IUniqueIdentityModel model, Expression<Func<TSource, TDestination>> projection) where TSource : class, IUniqueIdentityModel, new()
        {
            var data = repository.GetList();
            return data.GetByModel(model, projection);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="T"/> using the value of the <see cref="IIdentityModel.Id"/> property of the specified <see cref="IIdentityModel"/> instance. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static T GetByModel<T>(this IReadRepository<T> repository, IIdentityModel model) where T : class, IIdentityModel
        {
            if(repository is IDataOptimizedRepository<T> d)
            {
                return d.GetById(model.Id);
            }

            var data = repository.GetList();
            return data.GetByModel(model);
        }

		/// <summary>
		/// Retrieves an instance of <typeparamref name="TSource"/> using the value of the <see cref="IIdentityModel.Id"/> property of the specified <see cref="IIdentityModel"/> instance. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static TDestination GetByModel<TSource, TDestination>(this IReadRepository<TSource> repository, IIdentityModel model, Expression<Func<TSource, TDestination>> projection) where TSource : class, IIdentityModel where TDestination : IIdentityModel
        {
            if (repository is IDataOptimizedRepository<TSource> d)
            {
                return d.GetById(model.Id, projection);
            }

            var data = repository.GetList();
            return data.GetByModel(model, projection);
        }

		/// <summary>
		/// Retrieves a new, or existing instance from <typeparamref name="T"/> using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property from the specified <see cref="IUniqueIdentityModel"/> instance. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static T GetOrCreateByModel<T>(this IReadRepository<T> repository, IUniqueIdentityModel model, Func<T> instanceFactory) where T : class, IUniqueIdentityModel, new()
        {
            // The lookup is by Identifier, so it always loads the full list.
            var existing = repository.GetByModel(model);
            if (existing == null)
            {
                existing = instanceFactory();
                // Only a newly created instance gets the model's Identifier; an existing instance
                // is returned untouched.
                existing.Identifier = model.Identifier;
            }

            return existing;
        }

		/// <summary>
		/// Retrieves a new, or existing instance from <typeparamref name="T"/> using the value of the <see cref="IUniqueIdentityModel.Identifier"/> property from the specified <see cref="IUniqueIdentityModel"/> instance. ALL data is loaded by this method before performing any operation.
        /// </summary>
        public static async Task<T> GetOrCreateByModelAsync<T>(this IReadRepository<T> repository, IUniqueIdentityModel model, Func<T> instanceFactory) where T : class, IUniqueIdentityModel, new()
        {
            var existing = await repository.GetByModelAsync(model);
            if (existing == null)
            {
                existing = instanceFactory();
                // The async version follows the same rule: the Identifier is copied only onto a
                // newly created instance.
                existing.Identifier = model.Identifier;
            }

            return existing;
        }

		/// <summary>
		/// Retrieves a new, or existing instance from <typeparamref name="T"/> using the value of the <see cref="IIdentityModel.Id"/> property from the specified <see cref="IIdentityModel"/> instance. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static T GetOrCreateByModel<T>(this IReadRepository<T> repository, IIdentityModel model, Func<T> instanceFactory) where T : class, IIdentityModel
        {
            var existing = repository.GetByModel(model);
            if (existing == null)
            {
                // The Id is not copied onto the new instance; setting it is left to the factory or
                // the caller.
                existing = instanceFactory();
            }

            return existing;
        }

		/// <summary>
		/// Retrieves a new, or existing instance from <typeparamref name="T"/> using the value of the <see cref="IIdentityModel.Id"/> property from the specified <see cref="IIdentityModel"/> instance. This operation may be optimized in <see cref="IDataOptimizedRepository{T}"/> instances. ALL data is loaded by this method before performing any operation.
		/// </summary>
        public static async Task<T> GetOrCreateByModelAsync<T>(this IReadRepository<T> repository, IIdentityModel model, Func<T> instanceFactory) where T : class, IIdentityModel
        {
            var existing = await repository.GetByModelAsync(model);
            if (existing == null)
            {
                existing = instanceFactory();
            }

            return existing;
        }
	}
}
