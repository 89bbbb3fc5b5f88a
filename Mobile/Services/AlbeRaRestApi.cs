/*
 * Defines which REST path and verb serve each query and command this API handles. Most routes are
 * added through fluent MapGet and MapPost calls on the shared map. A reflection pass then adds a
 * POST route for each job step detail class.
 */
using System.Net.Http;
using Common;
using Common.Contracts.Connectivity;
using Common.Events;
using Common.Services;
using Contracts.Commands;
using Contracts.Models.Mobile;
using Contracts.Queries;
using RestSharp.Portable;
using System.Threading.Tasks;
using Common.Queries;
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Interfaces;

namespace Mobile.Services
{
    public class AlbeRaRestApi : ConfigurableRestApi
    {
        public AlbeRaRestApi(AlbeRaRestApiConfiguration configuration, IEventDispatcher eventDispatcher, IRestService restService) : base(configuration, eventDispatcher, restService)
        {
        }
         
        protected override Task CreateResourceMapAsync(IDictionary<Type, IRestOperationPartMapper> map)
        {
            // Path builders receive the request object. For example, FetchByIdQueryFor<JobModel>
            // with Id 7 becomes GET Job/7.
            map.MapGet<JobListQuery>("Job")
                .MapGet<FetchByIdQueryFor<JobModel>>((x) => $"Job/{x.Id}")
                .MapPost<JobSaveCommand>("Job")
                .MapPost<SendShareLoadInfoCommand>((args) => "Job/ShareLoadInfo/")
                .MapGet<JobStepDetailListQuery>((args) => $"JobStepDetail")
                .MapPost<SendDiagnosticsCommand>((args) => "diagnostics")
                .MapPost<TrackTelemetaryCommand>((args) => $"telemetary")
                ;
            
            typeof(JobStepDetailListModel).Assembly
                .GetTypes()
                .Where((t) => typeof(IJobStepDetail).IsAssignableFrom(t) && t.IsClass && t.IsPublic)
                .ToList()
                .ForEach((t) =>
                {
                    // Every public class implementing IJobStepDetail in the models' assembly posts
                    // to its own id, so Id 42 gives JobStepDetail/42. IDictionary.Add throws if a
                    // type is already a key.
                    map.Add(t, new DelegatedRestOperationPartMapper<IJobStepDetail>((args) => RestOperationPart.Post($"JobStepDetail/{args.Id}")));
                });

            return Task.CompletedTask;
        }
    }
}
