/*
 * Identity contracts: an untyped Id, a typed Id that hides it, and a Guid identifier.
 */
namespace Common.Data
{
	public interface IIdentityModel
	{
		object Id { get; set; }
	}

	public interface IIdentityModel<TIdentity> : IIdentityModel
	{
		new TIdentity Id { get; set; }
	}

	public interface IUniqueIdentityModel : IIdentityModel
	{
		System.Guid Identifier { get; set; }
	}
}
