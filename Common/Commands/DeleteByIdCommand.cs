/*
 * Adds a decimal WeightRequired, defaulting to zero, to the identifier-only delete command.
 */
namespace Common.Commands
{
    public class DeleteByIdCommand<TModel, TIdentity> : DeleteByIdCommand<TIdentity>
    {
        public decimal WeightRequired { get; set; } = 0;
    }
}
