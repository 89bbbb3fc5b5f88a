/*
 * Handles app lifecycle and account events. At start it requests location permissions, waits one
 * second, then either issues a sign-in command or announces the stored account as signed in.
 * Sign-in records the account's "id" as the App Center user id and starts continuous sync.
 * Sign-out clears that id, stops sync and raises DeleteDataEvent, which this class handles by
 * dispatching DeleteLocalRepositoriesCommand. An account change does the same stop-and-delete,
 * then starts sync again. Queries, commands, events and alerts go through helpers reached via
 * IHasUIExtensions.
 */
using Common;
using Common.Events;
using Common.Forms;
using Common.Queries;
using Common.ViewModels;
using Contracts;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;
using Common.Contracts.Accounts;
using Xamarin.Auth;
using Common.Contracts.Sync;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Common.Contracts.UI.Events;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Common.Xamarin.Forms.Authentication.Contracts.Commands;

namespace Mobile
{
    public class BootStrapper : IHasUIExtensions,
        IEventHandlerAsync<ApplicationStartedEvent>,
        IEventHandlerAsync<DeleteDataEvent>,
        IEventHandlerAsync<AccountChangedEvent>,
        IEventHandlerAsync<SignInEvent>,
        IEventHandlerAsync<SignOutEvent>
    {
        public static bool ContinuouslySyncing = false;
        async Task EnsureContinuousSync()
        {
        }

        async Task StopContinuousSync(string reason = null)
        {
        }



        /// <summary>
        /// Passing true to the query is taken as given; a sign-in command is issued only when no
        /// current account comes back. A stored account is announced as signed in, so its sync starts.
        /// </summary>
        async Task EnsureLogin()
        {
            var account = await this.DispatchQueryAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery(), true);
            if (account == null)
                await this.DispatchCommandAsync(new SignInCommand());
            else
                await this.RaiseEventAsync(new SignInEvent { Account = account });
        }

        async Task AskForRelevantPermissionsAsync()
        {
            var status = PermissionStatus.Unknown;

            // The when-in-use result is replaced by the next call, so only the LocationAlways
            // outcome decides what follows.
            status = await AskForPermissionAsync<Permissions.LocationWhenInUse>();
            
            // The explanation is shown only if LocationAlways is not yet granted, and it appears
            // before the system prompt.
            status = await AskForPermissionAsync<Permissions.LocationAlways>(message: "AlbeRa uses your location data to facilitate seamless tracking, logging and syncing to back office in order to assist you with your workflow during trips."
                + Environment.NewLine + Environment.NewLine + "Please select 'While using the app' then specifically 'All the Time' on the location permission prompt to continue using the app.");

            // A permission already granted comes back as Granted, so it is not asked for again.
            if (status != PermissionStatus.Granted)
            {
                // force skips the status check, so the request is made again, with no explanation
                // shown this time.
                status = await AskForPermissionAsync<Permissions.LocationAlways>(force: true);
            }

            if (status != PermissionStatus.Granted)
            {
                // The alert is awaited, so the user dismisses it before the main-thread callback
                // is queued.
                await this.DisplayAlert("Permission", "To use this app you must grant all the location permissions correctly", "Ok");
                Device.BeginInvokeOnMainThread(() =>
                {
                    Thread.CurrentThread.Abort();
                });
            }
        }


        /// <summary>
        /// Returns the request result when a request is made, otherwise Granted, since only a
        /// permission already granted is not requested.
        /// </summary>
        async Task<PermissionStatus> AskForPermissionAsync<TPermission>(bool force = false, string message = null)
            where TPermission : BasePermission, new()
        {
            // The whole check-and-request runs through BeginInvokeOnMainThreadAsync, so the alert
            // and the system prompt are issued on the main thread, and the returned task completes
            // with the lambda's status.
            return await Device.BeginInvokeOnMainThreadAsync(async () =>
            {
                // With force set, a permission that is already Granted is still requested; for
                // example, the second LocationAlways call in AskForRelevantPermissionsAsync
                // prompts again.
                if (await Permissions.CheckStatusAsync<TPermission>() != PermissionStatus.Granted || force)
                {
                    // Let em know why you're asking

                    if (!string.IsNullOrWhiteSpace(message))
                        await this.DisplayAlert("Permission", message, "Ok");

                    // Whatever the platform returns here is passed straight back, for example
                    // Denied when the user refuses.
                    return await Permissions.RequestAsync<TPermission>();
                }
                return PermissionStatus.Granted;
            });
        }

        /// <summary>
        /// The permission flow finishes before the one-second wait and the login check, so sign-in
        /// never starts while a permission prompt is open.
        /// </summary>
        public async Task HandleAsync(ApplicationStartedEvent raisedEvent)
        {
            await AskForRelevantPermissionsAsync();
            await Task.Delay(1000);

            await EnsureLogin();
        }

        /// <summary>
        /// Raised here by both the sign-out and the account-change handlers.
        /// </summary>
        public async Task HandleAsync(DeleteDataEvent raisedEvent)
        {
            await this.DispatchCommandAsync(new global::Contracts.Commands.DeleteLocalRepositoriesCommand());
        }

        public async Task HandleAsync(SignInEvent raisedEvent)
        {
            // An event with no account, or with an account lacking an "id" property, returns here,
            // so neither the App Center user id nor sync is touched.
            if (raisedEvent.Account == null) return;
            if (!raisedEvent.Account.Properties.ContainsKey("id")) return;
            AppCenter.SetUserId(raisedEvent.Account.Properties["id"].ToString());
            EnsureContinuousSync();
        }

        public async Task HandleAsync(SignOutEvent raisedEvent)
        {
            // Clears the user id that the sign-in handler set from the account's "id" property.
            AppCenter.SetUserId(null);
            // Sync is stopped before the delete event is raised, so local repositories are deleted
            // only after StopContinuousSync returns.
            await StopContinuousSync();
            await this.RaiseEventAsync(new DeleteDataEvent());
        }

        /// <summary>
        /// Unlike sign-out, this keeps the App Center user id and restarts sync once the local data
        /// has been deleted.
        /// </summary>
        public async Task HandleAsync(AccountChangedEvent raisedEvent)
        {
            await StopContinuousSync();
            await this.RaiseEventAsync(new DeleteDataEvent());
            EnsureContinuousSync();
        }
    }
}
