/*
 * Command carrying one diagnostics payload: a name, its content type, raw bytes and a description.
 */
namespace Contracts.Commands
{
    public class SendDiagnosticsCommand
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }
        public string Description { get; set; }
    }
}
