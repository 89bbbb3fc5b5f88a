/*
 * Extension methods that give any class marked IHasUIExtensions access to the app's services.
 * These cover dispatching queries and commands, raising and listening to events, alerts, toasts
 * and navigation. Services come from the static DependencyResolver, and the source object is used
 * only to make the methods available. Dispatches can be wrapped in a loading indicator. All calls
 * that touch pages run on the main thread against the top page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Contracts.UI.Commands;
using Common.Events;
using Common.Queries;
using Common.Services;
using Xamarin.Forms;

namespace Common.ViewModels
{
    /// <summary>
    /// Dispatch, events, alerts, toasts and navigation over the app's registered services, for any
    /// class that marks itself with <see cref="IHasUIExtensions"/>.
    /// </summary>
    public static class UIExtensions
    {
        /// <summary>
        /// The source is not used; the service is always the resolver's.
        /// </summary>
        public static T GetService<T>(this IHasUIExtensions source) where T : class
        {
            return DependencyResolver.GetService<T>();
        }

        public static IEnumerable<T> GetServices<T>(this IHasUIExtensions source) where T : class
        {
            return DependencyResolver.GetServices<T>();
        }

        /// <summary>
        /// A blocking dispatch shows the loading indicator until the query returns.
        /// </summary>
        public static Task<TResult> DispatchQueryAsync<TQuery, TResult>(this IHasUIExtensions source, TQuery query = null, bool blocking = false)
            where TQuery : class, new()
        {
            // The query defaults to null, and that null is passed to the dispatcher as is.
            return source.Blocking(blocking, () => source.GetService<IQueryDispatcher>().DispatchAsync<TQuery, TResult>(query));
        }

        public static Task<ICommandResponse> DispatchCommandAsync<T>(this IHasUIExtensions source, T command, bool blocking = false)
        {
            return source.Blocking(blocking, () => source.GetService<ICommandDispatcher>().DispatchAsync(command));
        }

        /// <summary>
        /// Shows the loading indicator only for blocking calls, and only when an IDialogService is
        /// registered. The finally block hides it even when the action throws, so a failed dispatch
        /// does not leave the app covered.
        /// </summary>
        internal static async Task<T> Blocking<T>(this IHasUIExtensions source, bool blocking, Func<Task<T>> action, string loadingText = null)
        {
            var dialogs = blocking ? source.GetService<IDialogService>() : null;
            if (dialogs != null)
            {
                await dialogs.ShowLoadingAsync(loadingText);
            }

            try
            {
                return await action();
            }
            finally
            {
                if (dialogs != null)
                {
                    await dialogs.HideLoadingAsync();
                }
            }
        }

        public static Task RaiseEventAsync(this IHasUIExtensions source, object @event)
        {
            return source.GetService<IEventDispatcher>().RaiseEventAsync(@event);
        }

        /// <summary>
        /// Subscribes to the events raised through the app's event dispatcher; disposing the result
        /// ends the subscription.
        /// </summary>
        public static IDisposable ListenEvent<T>(this IHasUIExtensions source, Action<T> handler)
        {
            // Falls back to EventAggregator.Default when no aggregator is registered.
            var aggregator = source.GetService<IEventAggregator>() ?? EventAggregator.Default;
            return aggregator.Observe<T>().Subscribe(handler);
        }

        public static IDisposable ListenEvent<T>(this IHasUIExtensions source, Func<T, Task> handler)
        {
            // The cast selects the Action overload above. Without it, the async lambda would bind
            // back to this Func overload. The handler runs as an async void lambda, so its
            // exceptions could not reach the caller; they are logged here instead.
            return source.ListenEvent<T>((Action<T>)(async @event =>
            {
                try
                {
                    await handler(@event);
                }
                catch (Exception e)
                {
                    Common.Logging.LoggingManager.LogError<IHasUIExtensions>($"Handling {typeof(T).Name} failed", e);
                }
            }));
        }

        public static Task DisplayAlert(this IHasUIExtensions source, string title, string message, string cancel)
        {
            // Runs on the main thread, and the dummy true fits the Func<Task<T>> form of
            // BeginInvokeOnMainThreadAsync.
            return Forms.Device.BeginInvokeOnMainThreadAsync(async () =>
            {
                await ApplicationViewAccessor.TopPage.DisplayAlert(title, message, cancel);
                return true;
            });
        }

        public static Task<bool> DisplayAlert(this IHasUIExtensions source, string title, string message, string accept, string cancel)
        {
            // Completes with true when the accept button is chosen and false for cancel.
            return Forms.Device.BeginInvokeOnMainThreadAsync(() => ApplicationViewAccessor.TopPage.DisplayAlert(title, message, accept, cancel));
        }

        public static Task ToastInfoAsync(this IHasUIExtensions source, string message)
        {
            return source.GetService<IToaster>().InformationAsync(message);
        }

        public static Task ToastErrorAsync(this IHasUIExtensions source, string message)
        {
            return source.GetService<IToaster>().ErrorAsync(message);
        }

        public static Task ToastSuccessAsync(this IHasUIExtensions source, string message)
        {
            return source.GetService<IToaster>().SuccessAsync(message);
        }

        /// <summary>
        /// Pushes the given page directly, instead of dispatching a NavigationCommand.
        /// </summary>
        public static Task NavigateTo(this IHasUIExtensions source, Page page)
        {
            return Forms.Device.BeginInvokeOnMainThreadAsync(async () =>
            {
                await ApplicationViewAccessor.TopPage.Navigation.PushAsync(page);
                return true;
            });
        }

        public static Task NavigateBack(this IHasUIExtensions source)
        {
            // Goes through the command dispatcher as a NavigateBackCommand, without the loading
            // indicator.
            return source.DispatchCommandAsync(new NavigateBackCommand(), false);
        }
    }
}
