/*
 * Notification kinds; New is the default value 0.
 */
namespace Contracts.Enumerations
{
    public enum NotificationType
    {
        New,
        Updated,
        Delete
    }
}
