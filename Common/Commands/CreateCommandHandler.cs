namespace Common.Commands
{
    using Common.Collections;
    using Common.Events;
    using System;

    /// <summary>
    /// Handler for dispatched <see cref="CreateCommand{T}" />. Raises <see cref="Created{T}" /> event.
    /// </summary>
    /// <typeparam name="T">Type of entity to be created.</typeparam>
    public class CreateCommandHandler<T> : RepositoryCommandHandler<T, CreateCommand<T>>
        where T : class, new()
    {
        public CreateCommandHandler(IEventDispatcher events, IRepository<T> repository) : base(events, repository)
        {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="command">Command to be executed.</param>
        public override void Execute(CreateCommand<T> command)
        {
            // Order: Before hook, add to repository, then raise Created; a throw in any step skips
            // the later ones.
            this.Before(command.Entity);
            this.OnExecuting(command.Entity);
            this.After(command.Entity);
        }

        /// <summary>
        /// Called after entity is created.
        /// </summary>
        /// <param name="entity">Created entity.</param>
        protected virtual void After(T entity)
        {
            // Raised only after Add returns, so handlers see the entity already added.
            this.Events.RaiseEvent(new Created<T>(entity));
        }

        /// <summary>
        /// Called before creating entity. 
        /// </summary>
        /// <param name="entity">Entity to be created.</param>
        protected virtual void Before(T entity)
        {
        }

        /// <summary>
        /// Called to add <paramref name="entity" /> to the repository.
        /// </summary>
        /// <param name="entity">Entity to be created.</param>
        protected virtual void OnExecuting(T entity)
        {
            // Only adds to the repository; any saving is left to the repository or unit of work.
            this.Repository.Add(entity);
        }
    }
}
