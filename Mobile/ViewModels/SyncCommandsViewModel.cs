/*
 * Backs a screen that lists the most recent queued REST commands and offers manual sync,
 * per-command detail, delete and a guided support flow. The list is rebound when the screen is
 * shown, after each processed REST command event and after a delete. The support command first
 * offers sign-in or sync as remedies. Failing those, it packages the local sqlite files, every
 * REST command and a device snapshot into an in-memory zip. Once the user confirms the size, it
 * sends the zip with a SendDiagnosticsCommand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Common;
using Common.Collections;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Common.Contracts.Sync;
using Common.Data;
using Common.ViewModels;
using Common.Xamarin.Forms.Authentication;
using Common.Xamarin.Forms.Authentication.Contracts.Commands;
using Contracts.Commands;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Mobile.Handlers.Sync;
using Newtonsoft.Json;
using Plugin.NetStandardStorage.Abstractions.Interfaces;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace Mobile.ViewModels
{
    public class SyncCommandsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only while a manual sync runs; checked together with the background job's Syncing
        /// flag so this screen does not start a sync while either one is in progress.
        /// </summary>
        private bool _manualSyncing;

        public SyncCommandsViewModel(IView view) : base(view) { }

        public List<RestCommandModel> Commands
        {
            get => Get(() => new List<RestCommandModel>());
            set => Set(value);
        }

        #region Override Methods

        /// <summary>
        /// Each RestCommandProcessedEvent rebinds the list; the first bind runs right after
        /// subscribing.
        /// </summary>
        protected override async Task OnShow()
        {
            this.ListenEvent<RestCommandProcessedEvent>(async x => await BindCommandsAsync());
            await BindCommandsAsync();
            await base.OnShow();
        }

        #endregion Override Methods

        #region Private Methods

        /// <summary>
        /// Orders the query's results newest first and keeps 50, so older commands are not listed
        /// here, although the support archive still includes them.
        /// </summary>
        private async Task BindCommandsAsync()
        {
            var commands = await this.DispatchQueryAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery());
            Commands = commands.OrderByDescending(x => x.CreatedOn).Take(50).ToList();
        }

        #endregion Private Methods

        public ICommand SendCommand => CreateCommand(async () =>
        {
            if (_manualSyncing || BackgroundSyncCommandsJob.Syncing)
            {
                await this.ToastInfoAsync("already syncing");
                return;
            }

            try
            {
                _manualSyncing = true;
                await this.ToastInfoAsync("Manual sync started");

                // Pushes queued REST commands first, with blocking false, then runs a manual,
                // non-silent SyncCommand; the finally block clears the flag even when either
                // dispatch throws.
                await this.DispatchCommandAsync(new RestCommandSyncCommand { ExceptionMustBlock = true, ExceptionRetryThreshold = 20 }, blocking: false);
                await this.DispatchCommandAsync(new SyncCommand() { Automatic = false, Silent = false });

                await this.ToastInfoAsync("Manual sync finished");
            }
            finally
            {
                _manualSyncing = false;
            }
        });

        public ICommand DetailCommand => CreateCommand<RestCommandModel>(async c =>
        {
            // Shows what GetCommandInstance returns, serialized as indented JSON.
            await this.DisplayAlert("Detail", JsonConvert.SerializeObject(c.GetCommandInstance(), Formatting.Indented), "Close");
        });

        public ICommand ImportCommand => CreateCommand(async () =>
        {
        });

        public ICommand SupportCommand => CreateCommand(async () =>
        {
            var account = await this.DispatchQueryAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery());
            // When not signed in, it keeps offering sign-in until the user answers No or the
            // account becomes signed in, waiting one second after each sign-in before querying the
            // account again. If the user ends up signed in and confirms the issue is fixed, no
            // diagnostics are gathered; every other path falls through to them.
            if (!account.IsSignedIn())
            {
                while (await UserDialogs.Instance.ConfirmAsync("We notice you are not signed in to the app, this might be your issue, would you like to sign in now?", "Support", "Yes", "No"))
                {
                    await this.DispatchCommandAsync(new SignInCommand(), true);
                    await Task.Delay(1000);

                    account = await this.DispatchQueryAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery());

                    if (account.IsSignedIn()) 
                        break;
                }

                if (account.IsSignedIn() && await UserDialogs.Instance.ConfirmAsync("Did this fix your issue?", "Support", "Yes", "No"))
                    return;
            }
            else //logged in, see if sync fixes the issue
            {
                if (!await UserDialogs.Instance.ConfirmAsync("Have your tried to do a sync?", "Support", "Yes", "No"))
                {
                    if (await UserDialogs.Instance.ConfirmAsync("Would you like to try sync now?", "Support", "Yes", "No"))
                    {
                        // ICommand.Execute returns void, so the sync is not awaited and the next
                        // question can appear while the sync is still running.
                        SendCommand.Execute(null);

                        if (await UserDialogs.Instance.ConfirmAsync("Did this fix your issue?", "Support", "Yes", "No"))
                            return;
                    }
                }
            }

            using (var memoryStream = new MemoryStream())
            {
                var commands = await this.DispatchQueryAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery());

                var restCommands = commands.OrderByDescending(x => x.CreatedOn).ToList();
                // Jobs is null when the query returns null; the check below uses jobs?.Any() !=
                // true so that null and empty count alike.
                var jobs = (await this.DispatchQueryAsync<JobListQuery, Paged<JobModel>>(new JobListQuery()))?.Items;

                // Stops only when there are no REST commands, no jobs and no unexpired account
                // together.
                if (!restCommands.Any() && jobs?.Any() != true && (account.IsNull() || account.IsExpired()))
                {
                    await this.ToastErrorAsync("You do not have any data on this device and you are not signed in.");
                    return;
                }

                var issue = await UserDialogs.Instance.PromptAsync(new PromptConfig
                {
                    Title    = "Support",
                    Message = "Please describe your issue briefly?"
                });

                // Cancelling the prompt ends the flow silently, while a blank description is
                // rejected with a toast.
                if (!issue.Ok)
                    return;

                if (String.IsNullOrWhiteSpace(issue.Text))
                {
                    await this.ToastErrorAsync("Please provide a brief description of your issue.");
                    return;
                }


                var storage = this.GetService<IFileSystem>().LocalStorage;

                var files = storage.GetFiles();

                // leaveOpen is true so memoryStream stays usable after the archive is disposed;
                // disposing the archive writes the zip's central directory, which is why Length
                // and ToArray are read only after this block.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                    {
                        // Copies each local storage file whose path ends with sqlite into an entry
                        // named after the file; other files are skipped.
                        if (file.FullPath.EndsWith("sqlite"))
                        {
                            using (var entryStream = archive.CreateEntry(file.Name).Open())
                            using (var fileStream = file.Open(FileAccess.Read))
                            {
                                fileStream.CopyTo(entryStream);
                            }

                            continue;
                        }
                    }

                    // Unlike the on-screen list, this entry holds every REST command, newest
                    // first.
                    using (var commandsJson = archive.CreateEntry("restcommands.json").Open())
                    using (var sw = new StreamWriter(commandsJson))
                    {
                        sw.Write(JsonConvert.SerializeObject(restCommands));
                    }

                    using (var deviceJson = archive.CreateEntry("device.json").Open())
                    using (var sw = new StreamWriter(deviceJson))
                    {
                        // Account fields use null-conditional access because the signed-out path
                        // can reach here with a null account; connection profiles are joined with
                        // | into one string.
                        sw.Write(JsonConvert.SerializeObject(new
                        {
                            account = new
                            {
                                username   = account?.Username,
                                attributes = account?.Properties
                            },
                            job = new
                            {
                                active      = BackgroundSyncQueryJob.IsActive,
                                lastAttempt = BackgroundSyncQueryJob.LastAttempt,
                            },
                            device = new
                            {
                                model        = DeviceInfo.Model,
                                manufacturer = DeviceInfo.Manufacturer,
                                name         = DeviceInfo.Name,
                                version      = DeviceInfo.VersionString,
                                platform     = DeviceInfo.Platform,
                                idiom        = DeviceInfo.Idiom,
                                type         = DeviceInfo.DeviceType,
                                battery = new
                                {
                                    level  = Battery.ChargeLevel,
                                    source = Battery.PowerSource.ToString(),
                                    state  = Battery.State.ToString()
                                },
                                connectivity = new
                                {
                                    connection = string.Join("|", Connectivity.ConnectionProfiles.Select(x => x.ToString()).ToArray()),
                                    access     = Connectivity.NetworkAccess.ToString()
                                }
                            }
                        }));
                    }
                }

                // Measured from the finished archive and rounded to two decimals for the
                // confirmation prompt.
                var sizeInMb = Math.Round(DataSize.FromBytes(memoryStream.Length).TotalMegaBytes.AsDecimal(), 2);
                var confirm = await this.DisplayAlert("Send Diagnostics", $"Do you wish to send {sizeInMb} MB of diagnostic data to support?", "Yes", "No");

                if (confirm)
                {
                    // The username falls back to anonymous when there is no account; only a
                    // successful response produces a toast.
                    var response = await this.DispatchCommandAsync(new SendDiagnosticsCommand
                    {
                        Name = account?.Username ?? "anonymous",
                        ContentType = "application/zip",
                        Content = memoryStream.ToArray(),
                        Description = issue.Text
                    });

                    if (response.Success)
                    {
                        await this.ToastSuccessAsync($"Diagnostics sent successfully for {account?.Username} at {DateTime.Now.ToString()}");
                    }
                }
            }
        });

        public ICommand DeleteCommand => this.CreateCommand<RestCommandModel>(async c =>
        {
            // After confirmation, deletes by Identifier and rebinds so the list no longer shows
            // the removed command.
            var response = await this.DisplayAlert("Delete", "Are you sure?", "Yes", "No");
            if (response)
            {
                await this.DispatchCommandAsync(new RestCommandDeleteCommand { Id = c.Identifier });
                await this.ToastSuccessAsync($"Deleted");
                await BindCommandsAsync();
            }
        });
    }
}
