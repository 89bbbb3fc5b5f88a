/*
 * Carries only the identifier of the entity to delete.
 */
namespace Common.Commands
{
    public class DeleteByIdCommand<TIdentity>
    {
        public TIdentity Id { get; set; }
    }
}
