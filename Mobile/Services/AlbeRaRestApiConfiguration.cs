/*
 * Configures the REST API for offline use: requests made offline are queued,
 * SendDiagnosticsCommand must go online, and the online check uses a default
 * RestApiIsOnlineConfiguration. During a sync, one schedule pulls the job list ten per page,
 * starting from the last sync. Its post-processing drops server jobs that would overwrite local
 * ones that are completed or more recently updated.
 */
using Common.Collections;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Common.Services;
using Contracts.Commands;
using Contracts.Interfaces;
using Contracts.Models.Mobile;
using Contracts.Queries;
using RestSharp.Portable;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common;

namespace Mobile.Services
{
    public class AlbeRaRestApiConfiguration : RestApiConfiguration, IOfflineRestApiConfiguration, IIsOnlinePollingRestApiConfiguration
    {
        private readonly IRepository<JobModel> _jobRepository;

        public AlbeRaRestApiConfiguration(IRepository<JobModel> jobRepository)
        {
            _jobRepository = jobRepository;
        }

        public IAuthenticator Authenticator { get; set; }

        public OfflineRestApiBehaviour Behaviour => OfflineRestApiBehaviour.QueueRequests;

        public RestApiIsOnlineConfiguration IsOnline { get; } = new RestApiIsOnlineConfiguration();

        /// <summary>
        /// Both lists are rebuilt on each access, so adding to a returned list changes nothing.
        /// </summary>
        public List<Type> RequireOfflineTypes => new List<Type>()
        {
        };

        public List<Type> RequireOnlineTypes => new List<Type>()
        {
            typeof(SendDiagnosticsCommand)
        };

        public Func<SyncCommand, Task<RestApiOfflineSchedule[]>> OfflineScheduleFactory =>
            (command) => Task.FromResult(new List<RestApiOfflineSchedule>
            {
                new RestApiOfflineSchedule
                {
                    // Each page query takes the status's Page and LastSync with 10 per page.
                    // PostProcess sends only a Paged<JobModel> through ReturnOnlyNewerJobs and
                    // casts anything else to IEnumerable, which gives null for non-sequences.
                    Name = "Job List",
                    QueryFactory = (status) => new JobListQuery
                    {
                        Page = status.Page,
                        PageSize = 10,
                        LastUpdatedSince = status.LastSync
                    },
                    ReturnType = typeof(Paged<JobModel>),
                    PostProcess = (obj) => obj is Paged<JobModel> paged ? ReturnOnlyNewerJobs(paged) : obj as IEnumerable,
                    RepositoryType = typeof(JobModel),
                }
            }.ToArray());

        private IEnumerable<JobModel> ReturnOnlyNewerJobs(IEnumerable<JobModel> jobs)
        {
            var ids = jobs.Select((x) => x.Identifier);
            var items = _jobRepository.GetList((x) => ids.Contains(x.Identifier));

            var filtered = new List<JobModel>();

            foreach (var job in jobs)
            {
                if (items.Contains(job))
                {
                    var item = items.GetByModel(job);

                    // Local jobs that are Completed are never replaced. Otherwise the server copy
                    // is kept when ServerUpdated is at or after LastUpdated; for example, server
                    // 10:05 against local 10:00 is kept, and 09:55 is dropped.
                    if (item.Status != Contracts.Enumerations.JobStatus.Completed && job.ServerUpdated >= item.LastUpdated)
                    {
                        filtered.Add(job);
                    }
                }
                else
                {
                    // Jobs with no local match are always kept.
                    filtered.Add(job);
                }
            }

            return filtered;
        }
    }
}
