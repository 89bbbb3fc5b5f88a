/*
 * Pulls offline data from every online REST API into local repositories, with one sync running per
 * process at a time. ExecuteAsync claims the static _currentSync slot and walks the APIs.
 * SyncDataAsync then walks each API's schedules: it reads the stored SyncStatus, builds a query,
 * and pages through results by reflection on IRestService.RequestAsync. Each page is saved into
 * the repository for the schedule's type. SyncTypeProgress and SyncTypeCompleted events are
 * raised, and their handlers write paging state back into SyncStatus. SyncStopCommand sets the
 * static _stopSync flag, which is checked between pages, schedules and APIs, and then waits until
 * _currentSync is cleared.
 */
using Common.Collections;
using Common.Commands;
using Common.Contracts.Connectivity;
using Common.Contracts.Sync;
using Common.Events;
using Common.Queries;
using Common.Services;
using Common.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Common.Handlers.Sync
{
    public class SyncCommandHandler : ICommandHandlerAsync<SyncCommand>,
                                      ICommandHandlerAsync<SyncStopCommand>
    {
        private readonly ICommandDispatcher _commandDispatcher;
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly IEventDispatcher _eventDispatcher;

        private readonly IEnumerable<IRestApi> _restApis;
        private readonly IRestService _restService;


        /// <summary>
        /// Static, so every handler instance shares them. A non-null _currentSync means a sync is
        /// running.
        /// </summary>
        private static volatile SyncCommand _currentSync;
        private static volatile bool _stopSync;


        public SyncCommandHandler(IQueryDispatcher queryDispatcher,
                                  IEventDispatcher eventDispatcher,
                                  ICommandDispatcher commandDispatcher,
                                  IEnumerable<IRestApi> restApis,
                                  IRestService restService)
        {
            _queryDispatcher = queryDispatcher;
            _eventDispatcher = eventDispatcher;
            _commandDispatcher = commandDispatcher;
            _restApis = restApis;
            _restService = restService;
        }

        /// <summary>
        /// Status events are raised only for non-silent commands. The overload below adds item
        /// counts for progress displays.
        /// </summary>
        private async Task NotifyAsync(SyncCommand command, string text, Type type = null)
        {
            if (!command.Silent)
            {
                await _eventDispatcher.RaiseEventAsync(new SyncTypeStatusEvent { Text = text, Type = type });
            }
        }


        private async Task NotifyAsync(SyncCommand command, string text, Type type, long completedItems, long? totalItems)
        {
            if (!command.Silent)
            {
                await _eventDispatcher.RaiseEventAsync(new SyncTypeStatusEvent { Text = text, Type = type, CompletedItems = completedItems, TotalItems = totalItems });
            }
        }


        public async Task ExecuteAsync(SyncCommand command)
        {
            // A fresh request arriving while a non-fresh sync runs first stops that sync and waits
            // for it. Once the stop returns, _currentSync is null, so the fresh sync proceeds.
            if (_currentSync != null && !_currentSync.Fresh && command.Fresh)
            {
                await ExecuteAsync(new SyncStopCommand());
            }

            if (_currentSync != null)
            {
                // Only manual, non-silent requests are told that they were turned away.
                if (!command.Silent && !command.Automatic)
                {
                    _eventDispatcher.RaiseEventAsync(new SyncHaltedEvent { Reason = "A synchronisation is already in progress..." });
                }
                return;
            }

            try
            {
                // Clearing the flag before claiming the slot keeps a stop meant for the previous
                // run from ending this one.
                _stopSync = false;
                _currentSync = command;

                foreach (var api in _restApis)
                {
                    if (!api.IsOnline)
                    {
                        if (!command.Silent && !command.Automatic)
                        {
                            await NotifyAsync(command, api.Name + " cannot be accessed");
                        }
                        continue;
                    }
                    await SyncDataAsync(command, api);
                    // A stop ends the API loop without the "up to date" notice.
                    if (_stopSync)
                    {
                        break;
                    }
                    await NotifyAsync(command, api.Name + " offline data is up to date");
                }
            }
            catch (Exception ex)
            {
                // Errors become a status message (for non-silent commands) and are not rethrown.
                await NotifyAsync(command, "Error : " + ex.Message);
            }
            finally
            {
                // Releases the slot so the next sync can start and a waiting stop command can
                // return.
                _currentSync = null;
            }
        }


        /// <summary>
        /// Syncs every scheduled repository type for one API in schedule order. An interval that
        /// has not yet elapsed skips that schedule; a null query ends the whole API pass.
        /// </summary>
        private async Task SyncDataAsync(SyncCommand command, IRestApi api)
        {
            var schedules = await api.GetOfflineScheduleAsync(command);

            foreach (var schedule in schedules)
            {
                if (_stopSync)
                {
                    break;
                }

                // The repository type is known only from the schedule, so IRepository<T> is closed
                // over it and resolved at runtime.
                var repositoryItemType = typeof(IRepository<>).MakeGenericType(schedule.RepositoryType);
                var repository = DependencyResolver.GetService(repositoryItemType, null);

                var syncStatus = await _queryDispatcher.DispatchAsync<SyncStatusQuery, SyncStatus>(new SyncStatusQuery { Type = schedule.RepositoryType });
                // A fresh sync deletes the type's stored data and re-reads its status. It then
                // clears LastSync, so the query factory sees no previous sync.
                if (command.Fresh)
                {
                    await _commandDispatcher.DispatchAsync(new DeleteSyncDataCommand { Type = schedule.RepositoryType });
                    syncStatus = await _queryDispatcher.DispatchAsync<SyncStatusQuery, SyncStatus>(new SyncStatusQuery { Type = schedule.RepositoryType });
                    syncStatus.LastSync = null;
                }

                // Resumes an interrupted paging run only if its last page is recent. Example:
                // LastPage 4 minutes ago with Page 3 gives Page 4. LastPage 15 minutes ago resets
                // Page and Saved to 0.
                if (syncStatus.LastPage.HasValue)
                {
                    if (DateTimeOffset.Now.Subtract(syncStatus.LastPage.Value).TotalMinutes > 10)
                    {
                        syncStatus.LastPage = null;
                        syncStatus.Saved = 0;
                        syncStatus.Page = 0;
                    }
                    else
                    {
                        syncStatus.Page++;
                    }
                }

                // A type that has never synced, or any fresh sync, ignores the interval. Example:
                // with Interval 1 hour and LastSync 20 minutes ago, this schedule is skipped.
                if (schedule.Interval.HasValue && !command.Fresh)
                {
                    if (syncStatus.LastSync.HasValue)
                    {
                        var diff = DateTimeOffset.Now.Subtract(syncStatus.LastSync.Value);
                        if (diff < schedule.Interval.Value)
                        {
                            // Skips only this schedule; later schedules and the SyncCompleted event
                            // still follow.
                            continue;
                        }
                    }
                }

                // A null result returns here, so this API raises neither the offline notice nor
                // SyncCompleted.
                var query = schedule.QueryFactory?.Invoke(syncStatus);
                if (query == null)
                {
                    return;
                }

                // Counters start from the saved count so a resumed run keeps counting. Example:
                // Saved 200 plus a 50-item page gives 250.
                long fetchItemCount = syncStatus.Saved;
                long toSaveCount = syncStatus.Saved;
                long savedCount = syncStatus.Saved;
                long? totalCount = null;
                object[] pageItems = null;

                // Gathers every item fetched for this schedule. The list is passed to
                // SyncTypeCompleted.
                var totalItems = new ArrayList();
                var started = DateTimeOffset.Now;

                await NotifyAsync(command, "Syncing " + schedule.Name, schedule.RepositoryType);

                // Loops until the fetched count equals the reported total or a page comes back
                // empty. Example: total 120 with 50-item pages fetches 50, 100, 120 and stops.
                // With no total, paging continues until an empty page arrives.
                do
                {
                    if (!api.IsOnline || _stopSync)
                    {
                        break;
                    }

                    // ReturnType is known only at runtime, so RequestAsync is closed over it by
                    // reflection. Its Task<T>.Result is also read by reflection once the task has
                    // been awaited.
                    var method = _restService.GetType().GetMethod(nameof(_restService.RequestAsync)).MakeGenericMethod(schedule.ReturnType);
                    var operation = api.ResolveOperationAsync(query).Result;

                    var resultTask = (Task)method.Invoke(_restService, new object[] { operation.Method, operation.Path, query });
                    await resultTask.ConfigureAwait(true);

                    var result = resultTask.GetType().GetProperty(nameof(Task<object>.Result)).GetValue(resultTask);
                    // A null response ends paging for this schedule.
                    if (result == null)
                    {
                        break;
                    }

                    // For paged responses TotalItems is kept. PostProcess, when set, receives the
                    // whole paged object; otherwise its Items property is taken.
                    var paged = result as IPaged;
                    if (paged != null)
                    {
                        var pagedCount = paged.TotalItems;
                        totalCount = pagedCount.HasValue ? (long?)pagedCount.Value : null;

                        if (schedule.PostProcess != null)
                        {
                            result = schedule.PostProcess(result);
                        }
                        else
                        {
                            result = (IEnumerable)paged.GetType().GetProperty("Items").GetValue(paged);
                        }
                    }
                    else if (schedule.PostProcess != null)
                    {
                        result = schedule.PostProcess(result);
                    }

                    // A single non-enumerable result is wrapped into a one-element array.
                    if (!(result is IEnumerable))
                    {
                        result = new object[] { result };
                    }

                    var processed = result as IEnumerable;
                    if (processed != null)
                    {
                        pageItems = processed.Cast<object>().ToArray();
                    }

                    totalItems.AddRange(pageItems);
                    // A non-positive total becomes 0. Example: -1 gives 0, and null stays null.
                    totalCount = totalCount <= 0 && totalCount != null ? 0 : totalCount;

                    fetchItemCount += pageItems.Length;
                    toSaveCount += pageItems.Length;

                    if (pageItems.Any())
                    {
                        // Copies into an array of RepositoryType so AddAsync gets the element type
                        // it expects. An item that cannot be cast makes Array.Copy throw, and
                        // ExecuteAsync catches that.
                        Array copy = Array.CreateInstance(schedule.RepositoryType, pageItems.Length);
                        Array.Copy(pageItems, copy, pageItems.Length);
                        await (Task)repository.GetType().GetMethod(nameof(IRepository<object>.AddAsync)).Invoke(repository, new object[] { copy });
                        savedCount += pageItems.Length;
                        // Example text: "Syncing Orders 250 of 1000 ". The " of" part is omitted
                        // when no total is known.
                        await NotifyAsync(command, $"Syncing {schedule.Name} {fetchItemCount}{(totalCount.HasValue ? $" of {totalCount}" : "")} ", schedule.ReturnType, fetchItemCount, totalCount);
                    }

                    // A non-paged query is sent exactly once.
                    if (!(query is PagedQuery pagedQuery))
                    {
                        break;
                    }

                    // After a page with items, progress is stored with the current page and then
                    // the page advances. An empty page after page 0 stores Page 0 with the running
                    // saved count.
                    if (pageItems.Any())
                    {
                        await _eventDispatcher.RaiseEventAsync(new SyncTypeProgress { Saved = savedCount, Type = schedule.RepositoryType, Page = pagedQuery.Page });
                        pagedQuery.Page++;
                    }
                    else if (pagedQuery.Page > 0)
                    {
                        await _eventDispatcher.RaiseEventAsync(new SyncTypeProgress { Saved = savedCount, Type = schedule.RepositoryType, Page = 0 });
                    }

                    GC.Collect(0);

                } while (totalCount != fetchItemCount && pageItems.Length != 0);

                // A stop skips the summary notices and the completion event.
                if (_stopSync)
                {
                    break;
                }

                // Zero means nothing was fetched in this run or saved in an earlier one.
                if (toSaveCount == 0)
                {
                    await NotifyAsync(command, "No " + schedule.Name + " to sync", schedule.ReturnType);
                }

                // Both counters start from Saved and grow by each page's length. Completion is
                // therefore reported whenever any items exist for the type.
                if (toSaveCount > 0 && savedCount == toSaveCount)
                {
                    await NotifyAsync(command, "Completed " + schedule.Name + " Sync", schedule.ReturnType, savedCount, toSaveCount);

                    // SyncTypeCompletedEventHandler turns this into the new LastSync and resets
                    // the paging state.
                    await _eventDispatcher.RaiseEventAsync(SyncTypeCompleted.ForType(schedule.RepositoryType, started, totalItems));
                    await _eventDispatcher.RaiseEventAsync(new SyncTypeCompleted(schedule.RepositoryType, started, totalItems));
                }
            }

            // A stopped sync does not raise SyncCompleted.
            if (_stopSync)
            {
                return;
            }

            // SyncCompleted is still raised after the offline notice.
            if (!api.IsOnline)
            {
                await NotifyAsync(command, api.Name + " is Offline");
            }

            await _eventDispatcher.RaiseEventAsync(new SyncCompleted());
        }


        /// <summary>
        /// Example: 5 items with chunkSize 2 gives chunks of 2, 2 and 1. An empty list gives no
        /// chunks, and a chunkSize of 0 or less throws.
        /// </summary>
        private List<List<T>> SplitIntoChunks<T>(List<T> list, int chunkSize)
        {
            if (chunkSize <= 0)
            {
                throw new ArgumentException("Chunk size must be greater than 0");
            }
            var retVal = new List<List<T>>();

            for (int i = 0; i < list.Count; i += chunkSize)
            {
                var amount = (list.Count - i) > chunkSize ? chunkSize : (list.Count - i);
                retVal.Add(list.GetRange(i, amount));
            }

            return retVal;
        }

        /// <summary>
        /// Completes at once if no sync is running. Otherwise it sets the flag and polls every 100
        /// ms until ExecuteAsync clears _currentSync. The flag stays set until the next sync resets
        /// it.
        /// </summary>
        public Task ExecuteAsync(SyncStopCommand command)
        {
            return Task.Run(async () =>
            {
                if (_currentSync != null)
                {
                    _stopSync = true;

                    while (_currentSync != null)
                    {
                        await Task.Delay(100);
                    }
                }
            });
        }
    }
}
