using System.Threading.Tasks;

namespace Common.Contracts.Data
{
    /// <summary>
    /// A repository that can load its data ahead of use, before the app goes offline.
    /// </summary>
    public interface IWarmupRepository
    {
        Task EnsureWarmupAsync();
    }
}
