/*
 * Xamarin.Forms application root that builds the icon-enabled navigation shell, starts App Center
 * telemetry, and turns lifecycle callbacks into application events raised on background tasks.
 * Subscriptions sit in two static lists that are disposed and emptied at sign-out or on sleep.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;

using Common;
using Common.ViewModels;

using Mobile.Common.Configuration;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Common.Contracts.UI;
using Common.Contracts.UI.Events;

namespace Mobile
{
    public partial class App : Xamarin.Forms.Application, IHasUIExtensions, IApplicationRoot
    {
        private static readonly List<IDisposable> _disposeOnSignOut = new List<IDisposable>();
        /// <summary>
        /// Disposed and cleared in OnSleep, so anything added in OnStart lives only until the next
        /// sleep.
        /// </summary>
        private static readonly List<IDisposable> _disposeOnPause = new List<IDisposable>();

        Xamarin.Forms.Page IApplicationRoot.MainPage
        {
            get => base.MainPage;
            set => base.MainPage = value;
        }

        public App()
        {
            InitializeComponent();

            // Process-wide callback that accepts a server certificate only when no SSL policy
            // errors are reported.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicy) => { return sslPolicy == System.Net.Security.SslPolicyErrors.None; };

            // Registers Font Awesome solid icons before the icon navigation page below is built.
            Plugin.Iconize.Iconize.With(new Plugin.Iconize.Fonts.FontAwesomeSolidModule());


            base.MainPage = new Plugin.Iconize.IconNavigationPage(new Views.MainPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            var appSettings = DependencyResolver.GetService<AppSettings>();

            // Joins the per-platform keys from AppSettings into one secret string and enables
            // Analytics and Crashes.
            AppCenter.Start(
                $"android={appSettings.AppCenter.Key.Android};uwp={appSettings.AppCenter.Key.UWP};ios={appSettings.AppCenter.Key.iOS}",
                typeof(Analytics), typeof(Crashes));

            _disposeOnPause.Add(this.ListenEvent<SignOutEvent>(async @event =>
            {
                // Clearing after disposal keeps a later sign-out from disposing the same items
                // twice.
                _disposeOnSignOut.ForEach(x => x.Dispose());
                _disposeOnSignOut.Clear();
            }));

            // Events fire on a thread-pool task one second after start, ApplicationStartedEvent
            // before ApplicationOpenedEvent.
            Task.Run(async () =>
            {
                await Task.Delay(1000);

                this.RaiseEventAsync(new ApplicationStartedEvent());
                this.RaiseEventAsync(new ApplicationOpenedEvent());
            });
        }

        protected override void OnSleep()
        {
            // Tears down the sign-out listener registered in OnStart.
            _disposeOnPause.ForEach(x => x.Dispose());
            _disposeOnPause.Clear();

            // Handle when your app sleeps
            Task.Run(async () =>
            {
                this.RaiseEventAsync(new ApplicationSleepEvent());
            });
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            Task.Run(async () =>
            {
                // Mirrors start: after one second, ApplicationResumeEvent, then
                // ApplicationOpenedEvent.
                await Task.Delay(1000);

                this.RaiseEventAsync(new ApplicationResumeEvent());
                this.RaiseEventAsync(new ApplicationOpenedEvent());
            });
        }
    }
}
