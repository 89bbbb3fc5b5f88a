namespace Common.Commands
{
    /// <summary>
    /// An update command.
    /// </summary>
    public class UpdateCommand<T> : EntityCommand<T>
    {
        // nothing happening here
        // just a marker
    }
}
