/*
 * Declares a command class that has no members of its own.
 */
using Contracts.Models;

namespace Contracts.Commands
{
    public class PushNotificationScheduleCommand
    {

    }
}
