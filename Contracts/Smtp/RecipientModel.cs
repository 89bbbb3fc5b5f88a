/*
 * Describes one mail recipient by full name, email address and phone number.
 */
namespace Contracts.Smtp
{
    public class RecipientModel
    {
        public string FullName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }
}
