using Common.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Commands
{

    /// <summary>
    /// Handler for dispatched <see cref="DeleteCommand{T}" />. Raises <see cref="Deleted{T}" /> event.
    /// </summary>
    /// <typeparam name="T">Type of entity to be removed.</typeparam>
    public class DeleteCommandHandler<T> : RepositoryCommandHandler<T, DeleteCommand<T>>
        where T : class
    {
        public DeleteCommandHandler(IEventDispatcher events, IRepository<T> repository) : base(events, repository)
        {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="command">Command to be executed.</param>
        public override void Execute(DeleteCommand<T> command)
        {
            // Order: Before hook, remove, then raise Deleted; a throw skips the later steps.
            this.Before(command.Entity);
            this.OnExecuting(command.Entity);
            this.After(command.Entity);
        }

        /// <summary>
        /// Called after entity is removed.
        /// </summary>
        /// <param name="entity">Removed entity.</param>
        protected virtual void After(T entity)
        {
            // Raised only after Remove returns.
            this.Events.RaiseEvent(new Deleted<T>(entity));
        }

        /// <summary>
        /// Called before removing entity. 
        /// </summary>
        /// <param name="entity">Entity to be removed.</param>
        protected virtual void Before(T entity)
        {
        }

        /// <summary>
        /// Called to remove <paramref name="entity" /> from the repository.
        /// </summary>
        /// <param name="entity">Entity to be removed.</param>
        protected virtual void OnExecuting(T entity)
        {
            // Only removes from the repository; it does not save.
            this.Repository.Remove(entity);
        }
    }
}
