namespace Common.Commands
{
    using Common;
    using System;

    /// <summary>
    /// Command that can be dispatched to remove an entity <typeparamref name="T" />.
    /// </summary>
    /// <typeparam name="T">Type of entity that will removed.</typeparam>
    public class DeleteCommand<T> : EntityCommand<T>
    {
    }
}
