/*
 * Event with only the string identity from its base class.
 */
using Common.Data;

namespace Contracts.Events
{
    public class JobCreatedEvent : IdentityModel<string>
    {
    }
}
