/*
 * Holds the app's configuration: API base address, name, service id and version, plus nested
 * identity server, App Center and push sections. The three nested sections are get-only and
 * created with the settings object, so callers fill in their properties rather than assign new
 * instances.
 */
using Common.Contracts.Models;
using System;

namespace Mobile.Common.Configuration
{
    public sealed class AppSettings
    {
        public Uri ApiBase { get; set; }
        public string Name { get; set; }
        public string ServiceId { get; set; }
        public string Version { get; set; }
        public IdentityServerConfiguration IdentityServer { get; } = new IdentityServerConfiguration();
        public AppCenterConfiguration AppCenter { get; } = new AppCenterConfiguration();
        public PushConfiguration Push { get; } = new PushConfiguration();
    }

    public class AppCenterConfiguration
    {
        /// <summary>
        /// Unlike the sections on AppSettings, Key has a setter, so it can be replaced, including
        /// with null.
        /// </summary>
        public AppCenterConfigurationKey Key { get; set; } = new AppCenterConfigurationKey();
    }
    public class AppCenterConfigurationKey
    {

        public string iOS { get; set; }

        public string Android { get; set; }

        public string UWP { get; set; }
    }
    public class PushConfiguration
    {
        public Uri BaseUri { get; set; }
    }

  
}
