/*
 * Loads one identity model by an untyped id, synchronously or asynchronously.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Common.Data
{
	public interface IDataOptimizedRepository<T> where T : IIdentityModel
	{
		Task<T> GetByIdAsync(object id);
		/// <summary>
		/// The projection expression lets a caller fetch a different identity-model shape built
		/// from T instead of the whole T.
		/// </summary>
		Task<TDestination> GetByIdAsync<TDestination>(object id, Expression<Func<T, TDestination>> projection) where TDestination : IIdentityModel;
		T GetById(object id);
		TDestination GetById<TDestination>(object id, Expression<Func<T, TDestination>> projection) where TDestination : IIdentityModel;
	}
}
