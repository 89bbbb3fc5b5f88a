/*
 * Records a sent mail: the command that produced it and the body that was used.
 */
namespace Contracts.Smtp
{
    public class SmtpSentEvent
    {
        public SmtpCommand Command { get; set; }
        public string Body { get; set; }
    }
}
