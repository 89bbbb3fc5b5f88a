/*
 * Drives the checklist screen for one job: it shows the job's steps in order, lets the driver open
 * a step only after the one before it is done, and completes the job. On show it reloads the job
 * from the local store and keeps whichever copy is newer, then rebinds whenever a sync brings a
 * newer copy. Bind derives the progress text, the all-completed flag and the step list from the
 * current Job. A connectivity handler added on show and removed on hide keeps CanShareLoadInfo
 * current.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Contracts.Sync;
using Common.Contracts.UI.Commands;
using Common.Queries;
using Common.ViewModels;
using Contracts.Commands;
using Contracts.Events.Mobile;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Microsoft.AppCenter.Crashes;
using Mobile.Views;
using Xamarin.Essentials;

namespace Mobile.ViewModels
{
    public class StepChecklistViewModel: BaseViewModel
    {
        private IObservable<IJobStepDetail[]> StepsObservable { get; set; }

        public JobModel Job
        {
            get => Get<JobModel>();
            set => Set(value);
        }
        
        public string Progress
        {
            get => Get<string>();
            set => Set(value);
        }
        
        public ObservableRangeCollection<IJobStepDetail> Steps { get; set; } = new ObservableRangeCollection<IJobStepDetail>();

        public StepChecklistViewModel(IView view, JobModel job) : base(view)
        {
            Job = job;
        }
        
        private void OnConnectivityChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CanShareLoadInfo));
        }

        private Task Bind()
        {
            // A job with no steps is left unbound, so the previous Progress, step list and
            // completion flag stay as they were.
            if (Job != null && Job.Steps.Any())
            {
               // Errors that GetJobSteps reports through the callback are sent to App Center crash
               // reporting.
               var steps =  Job.GetJobSteps(x => Crashes.TrackError(x));
               // Union drops duplicates and the filter drops blanks, so pickup locations A and B
               // with load number B give "A,B", and a blank load number adds nothing.
               Progress = string.Join(",",
                   Job.PickupLocations
                       .Union(new []{Job.LoadNumber}).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray()
               );
               AllStepsCompleted = steps.All(x => x.Completed);
               Steps.ReplaceAll(steps);
               OnPropertyChanged(nameof(CanShareLoadInfo));
            }
            
            return Task.CompletedTask;
        }

        protected override async Task OnShow()
        {
            await base.OnShow();

            if (Job == null)
            {
                await this.DispatchCommandAsync(new NavigateBackCommand(), true);
                return;
            }
            
            var fromDB = await this.DispatchQueryAsync<FetchByIdQueryFor<JobModel>, JobModel>(Job.Id, true);
            if (fromDB == null)
            {
                await this.DispatchCommandAsync(new NavigateBackCommand(), true);
                return;
            }

            // The stored copy replaces the passed-in job only when its server update time is later
            // than the job's LastUpdated; the same test guards sync updates below.
            if (fromDB.ServerUpdated > Job.LastUpdated)
            {
                Job = fromDB;
            }

            StepsObservable = Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => (sender, args) => h(args),
                h => Steps.CollectionChanged += h,
                h => Steps.CollectionChanged -= h)
                .Select(args => Steps.ToArray());

            Disposable(StepsObservable.Subscribe(steps => steps.ToList()));
            
            OnEvent<SyncTypeCompleted<JobModel>>(async @event =>
            {
                var job = @event.Saved.FirstOrDefault(x => x.Id == Job.Id);
                if (job != null && job.ServerUpdated > Job.LastUpdated)
                {
                    Job = job;
                    await Bind();
                }
            });

            // This handler must be removed in OnHide, because each show adds it again.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            
            await Bind();
        }

        protected override Task OnHide()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            return base.OnHide();
        }

        public bool AllStepsCompleted
        {
            get => Get<bool>();
            set => Set(value);
        }

        /// <summary>
        /// Only full internet access counts, so constrained or local-only network states disable
        /// sharing.
        /// </summary>
        public bool CanShareLoadInfo => Job != null && Connectivity.NetworkAccess == NetworkAccess.Internet;

        private async void NavigateToCommentPage(IJobStepDetail step)
        {
            var index = Steps.IndexOf(step);
            // This enforces step order: the step at index 2 opens only if the step at index 1 is
            // completed, while the first step always opens.
            if (index == 0 || Steps.ElementAt(index - 1).Completed)
            {
                await this.NavigateTo(new CommentPage(Job, step.Id));
            }
        }
        
        private async void NavigateToShareCurrentLoadPage()
        {
            await this.NavigateTo(new ShareCurrentLoadPage(Job));
        }

        private async void CompleteJob()
        {
            if (Job != null)
            {
                // The status is set locally before the save. A failed save puts the status back,
                // shows the error and stays on the checklist, so the driver can complete it again.
                var status = Job.Status;
                Job.Status = Contracts.Enumerations.JobStatus.Completed;
                try
                {
                    // The save is marked offline with the current UTC time as LastUpdated, and the
                    // existing NotificationRead value is carried over unchanged.
                    await this.DispatchCommandAsync(new JobSaveCommand
                    {
                        Id = Job.Id,
                        JobStatus = Contracts.Enumerations.JobStatus.Completed,
                        NotificationRead = Job.NotificationRead,
                        Offline = true,
                        LastUpdated = DateTimeOffset.UtcNow
                    }, true);
                }
                catch (Exception e)
                {
                    Job.Status = status;
                    await this.ToastErrorAsync(e.Message);
                    return;
                }

                // Reached only after the save succeeds, so this event is not raised for a failed
                // save.
                await this.RaiseEventAsync(new JobSavedEvent
                {
                    Job = Job
                });
                await this.NavigateBack();
            }
        }

        public ICommand NavigateToCommentPageCommand => CreateCommand<IJobStepDetail>(NavigateToCommentPage);

        public ICommand NavigateToShareCurrentLoadPageCommand =>
            CreateCommand(NavigateToShareCurrentLoadPage);
        
        public ICommand CompleteJobCommand => CreateCommand(CompleteJob);
    }
}
