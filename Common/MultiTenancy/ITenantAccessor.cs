/*
 * Resolves the current tenant's identifier as a string, asynchronously.
 */
using System.Threading.Tasks;

namespace Common.MultiTenancy
{
	public interface ITenantAccessor
	{
		Task<string> ResolveTenantAsync();
	}
}
