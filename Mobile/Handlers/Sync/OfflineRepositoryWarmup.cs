/*
 * Warms the offline repositories for five model types when a connectivity event reports the REST
 * API offline, in a fixed order and behind a loading spinner. The static _warmingUp flag is set on
 * the first such event and nothing here clears it, so later events return at once.
 */
using Common;
using Common.Background;
using Common.Collections;
using Common.Contracts.Accounts;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Common.Services;
using Contracts.Models.Mobile;
using System;
using System.Threading.Tasks;
using Common.Contracts.Data;

namespace Mobile.Handlers.Sync
{
    public class OfflineRepositoryWarmup : IEventHandlerAsync<ApiConnectivityChangedEvent>
    {
        private readonly IDialogService _dialogService;

        private static volatile bool _warmingUp;

        public OfflineRepositoryWarmup(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        private Task Warmup<T>()
        {
            // If the repository is not an IWarmupRepository, or the lookup gives null, a completed
            // task is returned and that type is skipped.
            return (DependencyResolver.GetService<IRepository<T>>() as IWarmupRepository)?.EnsureWarmupAsync() ?? Task.CompletedTask;
        }
        
        public async Task HandleAsync(ApiConnectivityChangedEvent raisedEvent)
        {
            if (_warmingUp)
            {
                return;
            }

            if (!raisedEvent.RestApi.IsOnline)
            {
                _warmingUp = true;
                try
                {
                    _dialogService.ShowLoadingAsync("Preparing offline data...");

                    await Warmup<SyncStatus>();
                    await Warmup<JobListModel>();
                    await Warmup<JobModel>();
                    await Warmup<JobStepDetailListModel>();
                    await Warmup<JobStepDetailModel>();
                }
                finally
                {
                    // Runs even when a warmup throws, so the spinner does not stay up.
                    _dialogService.HideLoadingAsync();
                }
            }
        }
    }
}
