/*
 * Sync settings; the defaults are a threshold of 5 and blocking exceptions.
 */
namespace Common.Contracts.Commands
{
    public class RestCommandSyncCommand
    {
        public int ExceptionRetryThreshold { get; set; } = 5;

        public bool ExceptionMustBlock { get; set; } = true;
    }
}
