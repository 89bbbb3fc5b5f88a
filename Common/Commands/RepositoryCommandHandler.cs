/*
 * Base for command handlers that pass an event dispatcher to their base class and keep a
 * repository for TEntity.
 */
using Common.Events;

namespace Common.Commands
{
    public abstract class RepositoryCommandHandler<TEntity, TCommand> : EventBasedCommandHandler<TCommand>
    {
        protected IRepository<TEntity> Repository;

        protected RepositoryCommandHandler(IEventDispatcher events, IRepository<TEntity> repository) : base(events)
        {
            Repository = repository;
        }
    }
}
