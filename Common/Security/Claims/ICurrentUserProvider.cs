/*
 * Exposes the current user as a ClaimsPrincipal for claim checks.
 */
using System.Security.Claims;

namespace Common.Security.Claims
{
	public interface ICurrentUserProvider
	{
		ClaimsPrincipal User { get; }		
	}
}
