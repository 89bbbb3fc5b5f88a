/*
 * Ties backend push registration to the app's start, sign-in, sign-out and token-refresh events.
 * Handling the start event checks that the push plugin exists, sets the static enabled flag, and
 * forwards the plugin's token, receive, open and dismiss events as app events. Sign-in keeps the
 * account in a static field and starts a background subscribe loop, as a token refresh does.
 * Sign-out starts a background unsubscribe and clears the account. The backend id is kept in
 * key-value storage under "RegistrationId", written after a successful subscribe and cleared after
 * a successful unsubscribe. Both backend methods return before their work ends.
 */
using Common;
using Common.Commands;
using Common.Events;
using Common.Push.Contracts.Subscribing;
using Common.Storage;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Newtonsoft.Json;
using Shiny.Locations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mobile.Handlers.PushNotifications
{
    using Configuration = global::Common.Configuration.IConfiguration;
    using global::Common.Contracts.UI.Events;
    using global::Common.Contracts.PushNotifications;
    using Plugin.PushNotification;
    using Xamarin.Auth;
    public class RegisterPushNotificationsEventHandler : IEventHandlerAsync<ApplicationStartedEvent>,
                                  IEventHandlerAsync<SignInEvent>, IEventHandlerAsync<SignOutEvent>, IEventHandlerAsync<PushNotificationTokenRefreshedEvent>
    {
        private ICommandDispatcher _commandDispatcher;
        private IKeyValueStorage _keyValueStorage;
        private IEventDispatcher _eventDispatcher;
        /// <summary>
        /// Static, so all instances see the account from the last sign-in. Null means signed out
        /// and makes both backend methods return at once.
        /// </summary>
        private static Account _account;
        private Configuration _configuration;
        public RegisterPushNotificationsEventHandler(Configuration configuration, ICommandDispatcher commandDispatcher, IKeyValueStorage keyValueStorage, IEventDispatcher eventDispatcher)
        {
            _configuration = configuration;
            _commandDispatcher = commandDispatcher;
            _keyValueStorage = keyValueStorage;
            _eventDispatcher = eventDispatcher;
        }

        private Task UnRegisterBackend()
        {
            if (_account == null)
            { 
                return Task.CompletedTask;
            }
            var token = String.Empty;
            // Reading the token throws NotImplementedException on a platform without the plugin;
            // that case is treated as no token.
            try
            {
                token = CrossPushNotification.Current.Token;
            }
            catch (NotImplementedException x)
            {

            }
            // With no token, nothing is unsubscribed and the plugin is not unregistered.
            if (string.IsNullOrWhiteSpace(token))
            {
                return Task.CompletedTask;
            }

            var tags = new List<string>();
            if (_account.Properties.ContainsKey("id"))
            {
                tags.Add("user:" + _account.Properties["id"]);
            }

            if (_account.Properties.ContainsKey("id"))
            {
                tags.Add("userid:" + _account.Properties["id"]);
            }

            if (_account.Properties.ContainsKey("username"))
            {
                tags.Add("username:" + _account.Properties["username"]);
            }
            // Not awaited: the method returns a completed task while this runs, so sign-out
            // finishes before the backend answers.
            Task.Run(() => {
                try
                { 
                    if (!string.IsNullOrWhiteSpace(_keyValueStorage.GetValue<string>("RegistrationId")))
                    {
                        var cmd = new UnSubscribeCommand()
                        {
                            ClientId = _configuration.GetAs("Push", new { ClientId = "" }).ClientId,
                            RegistrationId = _keyValueStorage.GetValue<string>("RegistrationId"),
                        };
                        // The dispatch is not awaited, so the finally block runs as soon as it
                        // starts, not after the backend replies.
                        _commandDispatcher.DispatchAsync(cmd).ContinueWith((x) =>
                        {
                            if (x.Status == TaskStatus.RanToCompletion && x.Result.Success)
                            {                                
                                // Cleared only when the unsubscribe ran to completion and reported
                                // Success; the next SubscribeCommand then carries a null
                                // RegistrationId.
                                _keyValueStorage.SetValue<string>("RegistrationId", null);
                            }
                        });
                    }
                }
                finally
                { 
                    // Because this is in finally, the plugin is unregistered whenever internet
                    // access is reported, even if building or dispatching the command threw.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {

                        CrossPushNotification.Current.UnregisterForPushNotifications();
                    }
                }
            });

            return Task.CompletedTask;
        }

        private Task RegisterBackend()
        {
            if (_account == null)
            {
                return Task.CompletedTask;
            }
            var registered = false;
            // Both locals are captured by the loop, so each call runs its own loop. A sign-in
            // followed by a token refresh can leave two loops subscribing at once.
            int registerAttempts = 0;
            Task.Run(async () => {
                // A failed or faulted subscribe counts as an attempt and waits before the next,
                // as a missing token does.
                while (!registered && registerAttempts < 100)
                { 
                    var token = String.Empty;
                    try
                    {
                        token = CrossPushNotification.Current.Token;
                    }
                    catch (NotImplementedException x)
                    {

                    }
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        var tags = new List<string>();
                        // Only the user id tag is sent; without an "id" property the tag list is
                        // empty.
                        if (_account.Properties.ContainsKey("id"))
                        {
                            tags.Add("user:" + _account.Properties["id"]);
                        }

                        // Sends whatever RegistrationId storage holds, so an earlier registration
                        // is resent with the current token.
                        var cmd = new SubscribeCommand()
                        {
                            ClientId = _configuration.GetAs("Push", new { ClientId = "" }).ClientId,
                            Handle = token,
                            Platform = Xamarin.Forms.Device.RuntimePlatform,
                            RegistrationId = _keyValueStorage.GetValue<string>("RegistrationId"),
                            Tags = tags
                        };

                        await _commandDispatcher.DispatchAsync(cmd).ContinueWith(x =>
                        {
                            if (x.Status == TaskStatus.RanToCompletion && x.Result.Success)
                            {
                                
                                // After a successful subscribe, the command's RegistrationId is
                                // stored and the loop ends.
                                _keyValueStorage.SetValue("RegistrationId", cmd.RegistrationId);
                                registered = true;
                            }
                        });
                    }
                    if (!registered)
                    {
                        // Linear backoff until a subscribe succeeds: 1s, then 2s, 3s, and so on.
                        // That adds up to about 83 minutes over 100 attempts.
                        await Task.Delay(1000 * ++registerAttempts);
                    }
                }
            });
            
            return Task.CompletedTask;
        }
        public async Task HandleAsync(ApplicationStartedEvent raisedEvent)
        {
            IPushNotification notifications = null;
            // If CrossPushNotification.Current throws NotImplementedException, the method returns
            // with enabled still false, and the sign-in, sign-out and token handlers then do
            // nothing.
            try
            {
                notifications = CrossPushNotification.Current;
                enabled = true;
            } 
            catch (NotImplementedException ni)
            {
                return;            
            }
            notifications.OnTokenRefresh += async (s, p) =>
            {
                // The refreshed token comes back to this class as a
                // PushNotificationTokenRefreshedEvent, which starts a new subscribe loop.
                await _eventDispatcher.RaiseEventAsync(new PushNotificationTokenRefreshedEvent() { Token = p.Token });
            };

            

            notifications.OnNotificationReceived += async (s, p) =>
            {
                if (p.Data.ContainsKey("ShinyNotification")) //shiny hands this, if opened
                    return;

                await _eventDispatcher.RaiseEventAsync(new PushNotificationRecievedEvent() { Data = p.Data });
            };

            notifications.OnNotificationOpened += async (s, p) =>
            {
                if (p.Data.ContainsKey("ShinyNotification")) //shiny hands this, if opened
                    return;

                // This is the event JobReadOnPushEventHandler handles; the identifier and the
                // notification type as text go with the data.
                await _eventDispatcher.RaiseEventAsync(new PushNotificationOpenedEvent() { Data = p.Data, Identifier = p.Identifier, Type = p.Type.ToString() });
                // Writes each data pair to debug output only; nothing below changes state.
                foreach (var data in p.Data)
                {
                    Debug.WriteLine("\t" + data.Key + " : " + data.Value);
                }
                
                if (string.IsNullOrEmpty(p.Identifier))
                {
                    if (p.Data.ContainsKey("color"))
                    {
                        Debug.WriteLine("Color Recieved");
                    }
                }
            };

            notifications.OnNotificationDeleted += async (s, p) =>
            {
                await _eventDispatcher.RaiseEventAsync(new PushNotificationDismissedEvent() { Data = p.Data });
            };

            notifications.OnNotificationError += async (s, p) =>
            {
            };

        }
        /// <summary>
        /// Static and shared by all instances. It is set once a start event finds the plugin, and
        /// this class never sets it back to false.
        /// </summary>
        static bool enabled;
        public Task HandleAsync(SignInEvent raisedEvent)
        {
            // Kept even before push is enabled: the first sign-in runs while the start is still
            // being handled, and a later token refresh subscribes with this account.
            _account = raisedEvent.Account;
            if (!enabled)
            {
                return Task.CompletedTask;
            }
            // Returns as soon as the subscribe loop is started.
            return RegisterBackend();
        }

        public async Task HandleAsync(SignOutEvent raisedEvent)
        {
            if (!enabled)
            {
                return;
            }
            //force notifications OFF
            await UnRegisterBackend();
            // Cleared after UnRegisterBackend returns, which happens before the background
            // unsubscribe finishes. That work reads only storage and configuration, not the
            // account.
            _account = null;
        }

        public Task HandleAsync(PushNotificationTokenRefreshedEvent raisedEvent)
        {
            if (!enabled)
            {
                return Task.CompletedTask;
            }
            // Resubscribes with the last signed-in account. After sign-out the account is null, so
            // RegisterBackend returns at once.
            return RegisterBackend();
        }
    }
}
