/*
 * Carries a single RestCommandModel as a command payload.
 */
using Common.Commands;

namespace Common.Handlers.Commands
{
    public class RestCommandRequestCommand
    {
        public Contracts.Commands.RestCommandModel Model { get; set; }
    }
}
