/*
 * Drives the main jobs screen, holding every job in one observable collection and splitting it
 * into in-progress, accepted, completed, new and rejected lists. Any change to that collection is
 * turned into a snapshot array and sent to Filter, which rebuilds the lists and flags new or
 * rejected jobs whose pack date falls on the same day as a scheduled job. OnShow does the first
 * load and registers handlers for sync, sign-in, sign-out and queued REST command events, which
 * reload or patch the collection and refresh the connectivity and unsynced flags. The job commands
 * send a JobSaveCommand that changes a job's status, then update the collection and move the
 * tabbed view to the matching tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Collections;
using Common.Commands;
using Common.Contracts.Accounts;
using Common.Contracts.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Data;
using Common.ViewModels;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using Contracts.Commands;
using Contracts.Enumerations;
using Contracts.Events.Mobile;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using Common.Validation;
using Microsoft.Extensions.Logging;
using Mobile.Handlers.Sync;
using Mobile.Views;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Mobile.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so GoToTab can check whether the view is a TabbedPage and switch its tabs.
        /// </summary>
        private readonly IView _view;

        public MainViewModel(IView view)
        : base(view)
        {
            _view = view;
        }

        /// <summary>
        /// Rebuilt on each OnShow; every CollectionChanged on Jobs yields a fresh array copy of the
        /// collection.
        /// </summary>
        private IObservable<JobModel[]> JobsObservable { get; set; }

        /// <summary>
        /// Runs the partitioning inside PerformTaskAsync with the message "Refreshing your jobs".
        /// Being async void, its callers cannot await it, so the lists update after the collection
        /// change that caused it.
        /// </summary>
        private async void Filter(JobModel[] jobs)
        {
            await PerformTaskAsync(async () =>
            {
                var activeJobs = jobs.Where(x => !x.Deleted).ToList();

                var inProgressJob = activeJobs.FirstOrDefault(j => j.Status == JobStatus.InProgress);

                // Clears every flag first, so a job that no longer clashes loses a flag set on an
                // earlier pass.
                activeJobs.ForEach(x=>x.HasConflicts = false);
                
                InProgressJob = inProgressJob;
                // The == true turns the nullable result into false when there is no in-progress
                // job.
                JobStarted = inProgressJob?.GetJobSteps()
                                          .Any(x => x.Completed) == true;

                AcceptedJobs = activeJobs.Where(j => j.Status == JobStatus.Accepted)
                                         .OrderBy(x => x.PackDate)
                                         .ToList();

                CompletedJobs = activeJobs.Where(j => j.Status == JobStatus.Completed)
                                          .OrderByDescending(x => x.PackDate)
                                          .ToList();

                // Scheduled jobs are the in-progress job plus all accepted jobs; the null filter
                // drops the first entry when nothing is in progress.
                var scheduledJobs = new[]
                    {
                        inProgressJob,
                    }.Union(
                        activeJobs.Where(j => j.Status == JobStatus.Accepted)
                    )
                    .Where(x => x != null)
                    .ToList();
                // Writes the field, not the local of the same name, storing lightweight references
                // that ViewJobConflicts reads later.
                this.scheduledJobs = scheduledJobs.Select(x => new JobReference { Id = x.Id, BookingRef = x.BookingRef, PackDate = x.PackDate }).ToList();

                // Compares calendar dates only: an accepted job packing at 08:00 and a new job
                // packing at 16:00 on the same day flag the new job.
                activeJobs.Where(j => j.Status == JobStatus.New
                                    && scheduledJobs.Any(x => x.PackDate.Date == j.PackDate.Date))
                          .ForEach(j =>
                           {
                               j.HasConflicts = true;
                           });

                activeJobs.Where(j => j.Status == JobStatus.Rejected
                                    && scheduledJobs.Any(x => x.PackDate.Date == j.PackDate.Date))
                          .ForEach(j =>
                           {
                               j.HasConflicts = true;
                           });

                NewJobs = activeJobs.Where(j => j.Status == JobStatus.New)
                                    .OrderBy(x => x.PackDate)
                                    .ToList();
                RejectedJobs = activeJobs.Where(j => j.Status == JobStatus.Rejected)
                                         .OrderBy(x => x.PackDate)
                                         .ToList();
                return "DONE";
            }, true, "Refreshing your jobs");
        }

        /// <summary>
        /// Holds the scheduled jobs from the latest Filter pass; it stays empty until Filter first
        /// runs.
        /// </summary>
        private IList<JobReference> scheduledJobs = new List<JobReference>();
        private ObservableRangeCollection<JobModel> Jobs { get; } = new ObservableRangeCollection<JobModel>();

        protected override async Task OnShow()
        {
            await base.OnShow();

            // Wraps CollectionChanged as an observable, dropping the sender and mapping each
            // change to a snapshot of Jobs.
            JobsObservable = Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                                           h => (sender, args) => h(args),
                                           h => Jobs.CollectionChanged += h,
                                           h => Jobs.CollectionChanged -= h)
                                       .Select(_ => Jobs.ToArray());

            // Subscribing here is what links collection changes to Filter; without it the list
            // properties are never filled.
            Disposable(JobsObservable.Subscribe(Filter));

            // Paired with the removal in OnHide, so the handler is attached only while the page is
            // shown.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            ListenEvent<RestCommandEnqueuedEvent>(x =>
            {
                BindPendingItems();
            });

            ListenEvent<RestCommandProcessedEvent>(x =>
            {
                BindPendingItems();
            });

            ListenEvent<ApiConnectivityChangedEvent>(x =>
            {
                // Unlike the initial check below, this ignores whether an account is signed in.
                HasConnectivity = x.RestApi.IsOnline && BackgroundSyncQueryJob.IsActive;
            });

            var account = await DispatchQueryAsync<CurrentAccountQuery, Account>();

            // Connectivity counts only when every REST API reports online, background sync is
            // active and an account exists; one offline API makes it false.
            HasConnectivity = GetServices<IRestApi>().All(x => x.IsOnline)
                           && BackgroundSyncQueryJob.IsActive
                           && account != null;

            await BindPendingItems();

            // Loads the job list before the sync, sign-in and sign-out handlers below are
            // registered.
            await Refresh();

            OnEvent<SyncTypeCompleted<JobModel>>(async @event =>
            {
                @event.Saved.ForEach(job =>
                {
                    // The predicate matches the same Id only where the local LastUpdated is not
                    // later than the server's update time.
                    Jobs.AddOrReplaceWhen(job, x => x.Id == job.Id
                                                 && x.LastUpdated <= job.ServerUpdated);
                });
                // Rebinding is skipped when the sync saved nothing, which avoids a needless
                // refilter.
                if (@event.Saved.Any())
                {
                    await BindJobs(Jobs.ToArray());
                }
            });

            OnEvent<SyncTypeStatusEvent>(async @event =>
            {
                HasConnectivity = true;
            });

            OnEvent<SyncTypeProgress>(async @event =>
            {
                // Only job syncs that saved at least one item trigger a full reload; progress for
                // other types or with zero saved is ignored.
                if (@event.Type != typeof(JobModel))
                    return;

                if (@event.Saved == 0)
                    return;

                await Refresh();
            });

            OnEvent<JobSavedEvent>(async @event =>
            {
                await BindJobs(Jobs.ToArray());
            });

            OnEvent<SignInEvent>(async @event =>
            {
                await Refresh();
            });

            OnEvent<SignOutEvent>(@event =>
            {
                HasConnectivity = false;
                // Clearing raises CollectionChanged, so Filter runs on an empty array and empties
                // every list and the in-progress job.
                Jobs.Clear();
            });
        }

        protected override Task OnHide()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;

            return base.OnHide();
        }

        private async Task<IEnumerable<JobModel>> GetJobs()
        {
            var res = await DispatchQueryAsync<JobListQuery, Paged<JobModel>>(new JobListQuery());

            // Yields null when the query returns no page; Refresh replaces that with an empty
            // sequence.
            return res?.Items;
        }

        private async Task Refresh()
        {
            var jobs = await GetJobs();

            // An empty result still rebinds, clearing jobs that the query no longer returns.
            await BindJobs((jobs ?? Enumerable.Empty<JobModel>()).ToArray());
        }

        private async Task BindPendingItems()
        {
            var commands = await DispatchQueryAsync<RestCommandQuery, Paged<RestCommandModel>>(new RestCommandQuery
            {
                Dispatched = false
            });

            // Counts a command as unsynced if it is undispatched with no error count, or has
            // failed fewer than 20 times; one with 20 or more errors no longer counts.
            HasUnsyncedItems = commands.Any(cmd => (cmd.IsDispatched == false && !cmd.ErrorCount.HasValue)
                                                || (cmd.ErrorCount.HasValue && cmd.ErrorCount.Value < 20));
        }

        private void OnConnectivityChanged(object sender, EventArgs e)
        {
            // CanShareLoadInfo reads the device network state, so it is re-raised whenever that
            // changes.
            OnPropertyChanged(nameof(CanShareLoadInfo));
        }

        private Task BindJobs(params JobModel[] jobs)
        {
            // Deleted jobs are dropped here as well as in Filter; ReplaceAll fires the collection
            // change that feeds Filter.
            Jobs.ReplaceAll(jobs.Where(x => !x.Deleted));

            var inProgressJob = Jobs.FirstOrDefault(j => j.Status == JobStatus.InProgress);

            // Sets the in-progress state right away, ahead of Filter, which sets the same two
            // properties again from its snapshot.
            if (inProgressJob != null)
            {
                InProgressJob = inProgressJob;
                JobStarted = inProgressJob.GetJobSteps()
                                          .Any(x => x.Completed);
            }
            else
            {
                InProgressJob = null;
                JobStarted = false;
            }

            // All the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public JobModel InProgressJob
        {
            get => Get<JobModel>();
            private set
            {
                Set(value);

                // Re-raised because CanShareLoadInfo depends on whether a job is in progress.
                OnPropertyChanged(nameof(CanShareLoadInfo));
            }
        }

        public bool JobStarted
        {
            get => Get<bool>();
            set => Set(value);
        }

        public bool CanShareLoadInfo => InProgressJob != null && Connectivity.NetworkAccess == NetworkAccess.Internet;

        public bool HasUnsyncedItems
        {
            get => Get(false);
            set => Set(value);
        }

        public bool HasConnectivity
        {
            get => Get(true);
            set => Set(value);
        }

        public IList<JobModel> NewJobs
        {
            get => Get<IList<JobModel>>();
            private set => Set(value);
        }

        public IList<JobModel> AcceptedJobs
        {
            get => Get<IList<JobModel>>();
            private set
            {
                Set(value);
                // HasAcceptedJobs is computed from this list, so bindings are told it changed too.
                OnPropertyChanged(nameof(HasAcceptedJobs));
            }
        }

        public bool HasAcceptedJobs => AcceptedJobs?.Any() == true;

        public IList<JobModel> CompletedJobs
        {
            get => Get<IList<JobModel>>();
            private set => Set(value);
        }

        public IList<JobModel> RejectedJobs
        {
            get => Get<IList<JobModel>>();
            private set => Set(value);
        }

        private async void NavigateToProfilePage()
        {
            await NavigateTo<ProfilePage>();
        }

        private async void NavigateToShareCurrentLoadPage()
        {
            await NavigateTo(new ShareCurrentLoadPage(InProgressJob));
        }

        private async void NavigateToInProgressPage()
        {
            await NavigateTo(new StepChecklistPage(InProgressJob));
        }

        private async void NavigateToCompletedJobDetailPage(JobModel completedJob)
        {
            await NavigateTo(new CompletedJobDetailPage(completedJob));
        }

        private async void NavigateToSyncPage()
        {
            await NavigateTo(new SyncCommandsPage());
        }

        private async void ViewJobConflicts(JobModel job)
        {
            // Uses the references cached by Filter, matching on pack date only.
            var confJobs = scheduledJobs.ToList().Where(x => x.PackDate.Date == job.PackDate.Date).ToList();

            // Pluralises "load" when more than one job clashes: two matches X and Y give
            // "Conflicts with loads X, Y".
            await DisplayAlert("Conflicts", $"Conflicts with load{(confJobs.Count() > 1 ? "s" : string.Empty)} {string.Join(", ", confJobs.Select(x => x.BookingRef))}", "Ok");
        }
        
        private async void AcceptJob(JobModel job)
        {
            // Jobs without conflicts are accepted at once; flagged ones need the user to pick
            // Accept in the dialog.
            var accept = !job.HasConflicts;
            if (!accept)
            {
                accept = await DisplayAlert("Conflicts", $"This job has conflicts{Environment.NewLine}Confirm acceptance", "Accept", "Cancel");
            }

            if (accept)
            {
                await DispatchJobSaveCommand(job, j => JobSaveCommand_UpdateStatus(j, JobStatus.Accepted)
                                           , successCallback: () =>
                                             {
                                                 Jobs.Update(job);
                                                 GoToTab(JobStatus.Accepted);
                                             });
            }
        }
        
        private async Task DispatchJobSaveCommand(JobModel jobModel, Func<JobModel, JobSaveCommand> commandFactory
                                                , Action successCallback = null
                                                , Action<IEnumerable<IValidationResult>> validationCallback = null)
        {
            // A factory is required; with none, nothing is sent and no callback runs.
            if (commandFactory != null)
            {
                var result = await DispatchCommandAsync(commandFactory(jobModel));

                // The success callback is skipped only when validation results exist and a
                // validation callback was given. No caller here passes one, so success runs even
                // when validation results come back.
                if (result.Validation.Any() && validationCallback != null)
                {
                    validationCallback(result.Validation);
                    return;
                }

                successCallback?.Invoke();
            }
        }

        /// <summary>
        /// Sets the model's Status before building the command, so the local job already holds the
        /// new status when the command is sent and when Jobs.Update runs.
        /// </summary>
        private Func<JobModel, JobStatus, JobSaveCommand> JobSaveCommand_UpdateStatus
            = (JobModel j, JobStatus s) =>
              {
                  j.Status = s;

                  return new JobSaveCommand
                  {
                      Id = j.Id,
                      JobStatus = s,
                      NotificationRead = j.NotificationRead,
                      LastUpdated = DateTimeOffset.UtcNow,
                  };
              };

        private async void RejectJob(JobModel job)
            => await DispatchJobSaveCommand(job, j => JobSaveCommand_UpdateStatus(j, JobStatus.Rejected)
                                          , successCallback: () => Jobs.Update(job));

        private async void PrepareJob(JobModel job)
        {
            // Only one job may be in progress; the command's canExecute applies the same rule.
            if (InProgressJob == null)
            {
                await DispatchJobSaveCommand(job, j => JobSaveCommand_UpdateStatus(j, JobStatus.InProgress)
                                           , successCallback: () =>
                                             {
                                                 Jobs.Update(job);
                                                 GoToTab(JobStatus.InProgress);
                                             });
            }
        }

        private async void CancelInProgressJob()
        {
            if (InProgressJob != null && InProgressJob.Steps.Any())
            {
                // A job can go back to New only if it has steps and none of them has been
                // completed.
                var canReset = InProgressJob.GetJobSteps().All(step => !step.Completed);

                if (canReset)
                {
                    await DispatchJobSaveCommand(InProgressJob, j => JobSaveCommand_UpdateStatus(j, JobStatus.New)
                                               , successCallback: () =>
                                                 {
                                                     Jobs.Update(InProgressJob);

                                                     // After the reset the user goes to the Accepted tab
                                                     // if any accepted jobs remain, otherwise to New.
                                                     if (AcceptedJobs.Any())
                                                     {
                                                         GoToTab(JobStatus.Accepted);
                                                     }
                                                     else
                                                     {
                                                         GoToTab(JobStatus.New);
                                                     }
                                                 });
                }
            }
        }

        private async void CancelAcceptedJob(JobModel job)
            => await DispatchJobSaveCommand(job, j => JobSaveCommand_UpdateStatus(j, JobStatus.New)
                                          , successCallback: () =>
                                            {
                                                Jobs.Update(job);

                                                // Stays on the current tab while accepted jobs
                                                // remain; only an empty Accepted list moves the user
                                                // to New.
                                                if(!AcceptedJobs.Any())
                                                {
                                                    GoToTab(JobStatus.New);
                                                }
                                            });

        private async void ReopenCompletedJob(JobModel job)
        {
            // Reopening puts the job back in progress, so it is allowed only when no other job is
            // in progress.
            if (InProgressJob == null)
            {
                await DispatchJobSaveCommand(job, j => JobSaveCommand_UpdateStatus(j, JobStatus.InProgress)
                                           , successCallback: () =>
                                             {
                                                 Jobs.Update(job);
                                                 GoToTab(JobStatus.InProgress);
                                             });
            }
        }

        /// <summary>
        /// Outer tab 1 holds the in-progress job; outer tab 0 holds a nested tab page with New at 0
        /// and Accepted at 1. Any other status selects outer tab 0 and leaves its inner tab
        /// unchanged.
        /// </summary>
        private void GoToTab(JobStatus status)
        {
            if (_view is TabbedPage parent)
            {
                var parentTabIndex = 0;
                int? childTabIndex = default;
                switch (status)
                {
                    case JobStatus.InProgress:
                        parentTabIndex = 1;
                        break;
                    case JobStatus.Accepted:
                        parentTabIndex = 0;
                        childTabIndex = 1;
                        break;
                    case JobStatus.New:
                        parentTabIndex = 0;
                        childTabIndex = 0;
                        break;
                }

                // Nothing happens unless the chosen outer tab is itself a TabbedPage.
                if (parent.Children[parentTabIndex] is TabbedPage jobsTabsParent)
                {
                    parent.CurrentPage = jobsTabsParent;

                    // The inner tab changes only when an index was chosen and that child is a
                    // ContentPage.
                    if (childTabIndex.HasValue && jobsTabsParent.Children[childTabIndex.Value] is ContentPage contentPage)
                    {
                        jobsTabsParent.CurrentPage = contentPage;
                    }
                }
            }
        }

        public ICommand NavigateToProfilePageCommand => CreateCommand(NavigateToProfilePage);
        public ICommand NavigateToShareCurrentLoadPageCommand => CreateCommand(NavigateToShareCurrentLoadPage);
        public ICommand NavigateToInProgressPageCommand => CreateCommand(NavigateToInProgressPage);
        public ICommand NavigateToCompletedJobDetailPageCommand => CreateCommand<JobModel>(NavigateToCompletedJobDetailPage);
        public ICommand NavigateToSyncPageCommand => CreateCommand(NavigateToSyncPage);
        public ICommand ViewJobConflictsCommand => CreateCommand<JobModel>(ViewJobConflicts);
        public ICommand AcceptJobCommand => CreateCommand<JobModel>(AcceptJob);
        public ICommand RejectJobCommand => CreateCommand<JobModel>(RejectJob);
        public ICommand CancelAcceptedJobCommand => CreateCommand<JobModel>(CancelAcceptedJob);
        /// <summary>
        /// canExecute repeats the in-method check, so the binding can disable preparing while a job
        /// is in progress.
        /// </summary>
        public ICommand PrepareJobCommand => CreateCommand<JobModel>(PrepareJob, canExecute: job => InProgressJob == null);
        public ICommand CancelInProgressJobCommand => CreateCommand(CancelInProgressJob);
        public ICommand ReopenCompletedJobCommand => CreateCommand<JobModel>(ReopenCompletedJob, canExecute: job => InProgressJob == null);
    }
}
