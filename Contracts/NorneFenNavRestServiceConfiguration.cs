/*
 * Holds credentials, a base address and an integration on/off flag for a REST service.
 */
using System;

namespace Contracts
{
    public class NorneFenNavRestServiceConfiguration
    {
        public string Username { set; get; }
        public string Password { set; get; }
        public Uri BaseUri { get; set; }
        public bool Integrate { get; set; }
    }
}
