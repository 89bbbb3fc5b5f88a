/*
 * Plain command data for saving a command record: instance, submitter type, dispatch time and
 * error.
 */
using System;

namespace Common.Contracts.Commands
{
    public class RestCommandSaveCommand
    {
        public object CommandInstance { get; set; }
        public string SubmittedByType { get; set; }
        public DateTime? DispatchedOn { get; set; }
        public string Error { get; set; }
    }
}
