using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Contracts.Sync;
using Common.Services;
using Common.Threading.Tasks;

namespace Common.Contracts.Connectivity
{
    /// <summary>
    /// Routing rules that decide whether a request object goes to a web service or stays local.
    /// </summary>
    public static class RestApiExtensions
    {
        /// <summary>
        /// Gets the <see cref="OfflineRestApiBehaviour"/> for the <see cref="IRestApi"/>, by casting its configuration to a <see cref="IOfflineRestApiConfiguration"/>. Returns <see cref="OfflineRestApiBehaviour.OnlineFirst"/> when the instance is not assignal to  <see cref="IOfflineRestApiConfiguration"/> type.
        /// </summary>
        public static OfflineRestApiBehaviour GetOfflineBehaviour(this IRestApi api)
        {
            // Null api or a configuration without offline settings both yield OnlineFirst.
            return (api?.Configuration as IOfflineRestApiConfiguration)?.Behaviour ?? OfflineRestApiBehaviour.OnlineFirst;
        }

        /// <summary>
        /// Determines whether the <see cref="IRestApi"/> instance can handle the operation for the specific object.
        /// </summary>
        /// <param name="api"></param>
        /// <param name="obj">An object instance or type</param>
        public static async Task<bool> CanHandleAsync(this IRestApi api, object obj)
        {
            return (await api.ResolveOperationAsync(obj)) != null;
        }

        /// <summary>
        /// Determines whether the <see cref="IRestApi"/> instance can handle the operation for the specific object.
        /// </summary>
        /// <param name="api"></param>
        /// <param name="obj">An object instance or type</param>
        public static bool CanHandle(this IRestApi api, object obj)
        {
            // Blocks the caller until the async resolution finishes.
            return AsyncHelper.RunSynchronously(() => api.CanHandleAsync(obj));
        }

        /// <summary>
        /// Determines whether the <see cref="IRestApi"/> can handle the operation for the specfic object,
        /// and IF it must handle the call because either the instance is online or extra metadata on the 
        /// instance determines that the operation must use the <see cref="RestApi"/> instance.
        /// </summary>
        /// <param name="api"></param>
        /// <param name="obj">An object instance or type</param>
        public static bool MustHandle(this IRestApi api, object obj)
        {
            // Example: OfflineFirst, type in neither list, online: canHandle true but the result
            // is false; listing the type in RequireOnlineTypes makes it true even when offline.
            var canHandle = api.CanHandle(obj);
            var isOnlineHandle = canHandle;

            if (api.Configuration is IOfflineRestApiConfiguration c)
            {
                if (api.RequireOnlineFor(obj))
                {
                    // Required-online types ignore both IsOnline and Behaviour; only mapping
                    // matters.
                    return canHandle;
                }

                isOnlineHandle = canHandle && !api.RequireOfflineFor(obj) && (c.Behaviour == OfflineRestApiBehaviour.OnlineFirst);
            }

            // Every path except the required-online one also needs the API to be reachable right
            // now.
            return isOnlineHandle && api.IsOnline;
        }

        /// <summary>
        /// Indicates whether the specified <see cref="IRestApi"/> must operate offline with the object, 
        /// depending on the configuration of the api, if the object type is added to the <see cref="IOfflineRestApiConfiguration.RequireOfflineTypes"/>
        /// </summary>
        /// <param name="api">Given api instance.</param>
        /// <param name="obj">An object instance or type</param>
        /// <returns></returns>
        public static bool RequireOfflineFor(this IRestApi api, object obj)
        {
            var configuration = api.Configuration as IOfflineRestApiConfiguration;
            if (configuration == null)
            {
                return false;
            }

            // Exact type match; obj must not be null.
            var type = obj as Type ?? obj.GetType();
            return configuration.RequireOfflineTypes?.Contains(type) ?? false;
        }

        /// <summary>
        /// Indicates whether the specified <see cref="IRestApi"/> must operate online with the object, 
        /// depending on the configuration of the api, if the object type is added to the <see cref="IOfflineRestApiConfiguration.RequireOnlineTypes"/>
        /// </summary>
        /// <param name="api">Given api instance.</param>
        /// <param name="obj">An object instance or type</param>
        /// <returns></returns>
        public static bool RequireOnlineFor(this IRestApi api, object obj)
        {
            var configuration = api.Configuration as IOfflineRestApiConfiguration;
            if (configuration == null)
            {
                return false;
            }

            var type = obj as Type ?? obj.GetType();
            return configuration.RequireOnlineTypes?.Contains(type) ?? false;
        }

        /// <summary>
        /// Gets the <see cref="RestApiOfflineSchedule"/> instances used to determine when to synchronize calls 
        /// between the client and the API, if the API instance of type is or can be configured for <see cref="IOfflineRestApiConfiguration"/> use.
        /// </summary>
        /// <param name="api"></param>
        /// <param name="command"></param>
        public static Task<RestApiOfflineSchedule[]> GetOfflineScheduleAsync(this IRestApi api, SyncCommand command)
        {
            // APIs without offline settings get an empty schedule array rather than null.
            return (api.Configuration as IOfflineRestApiConfiguration)?.OfflineScheduleFactory(command) ?? Task.FromResult(new RestApiOfflineSchedule[0]);
        }
    }
}
