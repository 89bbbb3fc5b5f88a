/*
 * Sends a System.Net.Mail message, with both awaitable and blocking variants.
 */
using System.Net.Mail;
using System.Threading.Tasks;

namespace Common.Net.Mail
{
	public interface ISmtpClient
	{
		Task SendMailAsync(MailMessage message);
		void SendMail(MailMessage message);
	}
}
