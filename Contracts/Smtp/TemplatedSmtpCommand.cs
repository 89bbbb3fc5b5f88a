/*
 * Mail command naming a template and the data object used to fill it.
 */
namespace Contracts.Smtp
{
    public class TemplatedSmtpCommand : SmtpCommand
    {
        public string Template { get; set; }

        public object Data { get; set; }
    }
}
