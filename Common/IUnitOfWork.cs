/*
 * Exposes synchronous and asynchronous Save on a disposable unit of work.
 */
namespace Common
{
    using System;
    using System.Threading.Tasks;

    public interface IUnitOfWork : IDisposable
    {
        void Save();
        Task SaveAsync();
    }
}
