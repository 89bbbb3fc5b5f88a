/*
 * Adds add and remove for one or more entities, passed as params arrays, each in a sync and an
 * async form.
 */
namespace Common
{
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    public interface IRepository<T> : IReadRepository<T>
    {
        void Add(params T[] entities);
        Task AddAsync(params T[] entities);
        void Remove(params T[] entities);
        Task RemoveAsync(params T[] entities);
    }
}
