namespace Common.Commands
{
    using Common;
    using System;

    /// <summary>
    /// Command that can be dispatched to create an entity of <typeparamref name="T" />.
    /// </summary>
    /// <typeparam name="T">Type of entity that will be created.</typeparam>
    public class CreateCommand<T> : EntityCommand<T>
    {
    }
}
