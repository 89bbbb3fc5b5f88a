/*
 * Base for outgoing mail commands: a subject plus To, Cc and Bcc recipient lists, each starting as
 * an empty list rather than null.
 */
using System.Collections.Generic;

namespace Contracts.Smtp
{
    public abstract class SmtpCommand
    {
        public string Subject { get; set; }
        public IEnumerable<RecipientModel> To { get; set; } = new List<RecipientModel>();
        public IEnumerable<RecipientModel> Bcc { get; set; } = new List<RecipientModel>();
        public IEnumerable<RecipientModel> Cc { get; set; } = new List<RecipientModel>();
    }
}
