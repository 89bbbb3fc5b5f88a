namespace Common.Commands
{
    using Microsoft.Extensions.DependencyInjection;
    using System;

    /// <summary>
    /// Command dispatcher that relies on <see cref="DependencyResolver" /> for executing commands handlers.
    /// </summary>
    [Obsolete("please use DependencyResolverCommandDispatcher instead", false)]
    public sealed class CommandDispatcher : DependencyResolverCommandDispatcher
    {
        /// <summary>
        /// Behaves exactly as DependencyResolverCommandDispatcher; it adds no behavior of its own.
        /// </summary>
        public CommandDispatcher() : base()
        {
        }
    }
}
