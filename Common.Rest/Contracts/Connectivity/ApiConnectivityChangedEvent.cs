/*
 * Event payload that carries only a reference to an IRestApi.
 */
namespace Common.Contracts.Connectivity
{
    public class ApiConnectivityChangedEvent
    {
        public IRestApi RestApi { get; set; }
    }
}
