/*
 * Gives page view models a locked property bag, tracking of subscriptions and shortcuts to the UI
 * extensions. The constructor ties the view's Appearing and Disappearing events to OnShow and
 * OnHide. Get and Set store values under the calling property's name, and Set raises
 * PropertyChanged only when the value changes. ListenEvent and OnEvent add their subscriptions to
 * a list that OnHide disposes in full, so one made before the first hide is also released then.
 * The command and UI helpers forward to Command and to UIExtensions, passing this view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Commands;
using Common.Events;
using Common.Services;
using Xamarin.Forms;

namespace Common.ViewModels
{
    /// <summary>
    /// Base of the page view models: a property bag that raises PropertyChanged, commands, and the
    /// UI extensions as members. OnShow and OnHide run when the view appears and disappears;
    /// subscriptions made while shown are released on hide.
    /// </summary>
    public abstract class BaseViewModel<TView> : INotifyPropertyChanged, IHasUIExtensions, IViewModel
        where TView : IView
    {
        /// <summary>
        /// Values keyed by property name, taken from the caller's member name; every read and write
        /// locks the dictionary.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        /// <summary>
        /// Subscriptions held until the next OnHide disposes and clears them.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        protected BaseViewModel(TView view)
        {
            View = view;
            // Event handlers return void, so the view does not wait for OnShow or OnHide to
            // finish.
            view.Appearing += async (sender, args) => await OnShow();
            view.Disappearing += async (sender, args) => await OnHide();
        }

        protected TView View { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        protected T Get<T>([CallerMemberName] string name = null)
        {
            return Get(default(T), name);
        }

        protected T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            lock (_properties)
            {
                // The cast throws when the stored value is not a T.
                return _properties.TryGetValue(name, out var value) ? (T)value : defaultValue;
            }
        }

        /// <summary>
        /// The factory's value is stored on first read, so later reads see the same instance.
        /// </summary>
        protected T Get<T>(Func<T> factory, [CallerMemberName] string name = null)
        {
            lock (_properties)
            {
                if (!_properties.TryGetValue(name, out var value))
                {
                    // If the factory throws, nothing is stored and the next read runs it again.
                    value = _properties[name] = factory();
                }

                return (T)value;
            }
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (_properties)
            {
                // The same reference, null included, is skipped. Value types and strings compare
                // with Equals, so Set(5) twice raises once. Other reference types raise even when
                // Equals holds. The first Set of a name always stores and raises.
                if (_properties.TryGetValue(name, out var old) && (ReferenceEquals(old, value) || (value is ValueType || value is string) && Equals(old, value)))
                {
                    return;
                }

                _properties[name] = value;
            }

            // Raised after the lock is released, so handlers never run while the bag is held.
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Lifetime

        protected virtual Task OnShow()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnHide()
        {
            lock (_disposables)
            {
                // A Dispose that throws ends the loop before Clear, leaving every subscription in
                // the list.
                _disposables.ForEach(x => x.Dispose());
                _disposables.Clear();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the subscription until the view is hidden.
        /// </summary>
        protected void Disposable(IDisposable disposable)
        {
            lock (_disposables)
            {
                _disposables.Add(disposable);
            }
        }

        protected void ListenEvent<T>(Action<T> handler)
        {
            Disposable(UIExtensions.ListenEvent<T>(this, handler));
        }

        /// <summary>
        /// Like ListenEvent, with the handler run on the UI thread.
        /// </summary>
        protected void OnEvent<T>(Func<T, Task> handler)
        {
            // Returning true only gives InvokeOnMainThreadAsync a result type.
            Disposable(UIExtensions.ListenEvent<T>(this, @event => Forms.Device.BeginInvokeOnMainThreadAsync(async () =>
            {
                await handler(@event);
                return true;
            })));
        }

        protected void OnEvent<T>(Action<T> handler)
        {
            // Wraps the synchronous handler as a completed task so it takes the same main-thread
            // path.
            OnEvent<T>(@event =>
            {
                handler(@event);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Runs the task, with the loading text shown while it runs when blocking; a failure is
        /// logged and gives the default result.
        /// </summary>
        protected async Task<T> PerformTaskAsync<T>(Func<Task<T>> task, bool blocking, string loadingText)
        {
            try
            {
                return await this.Blocking(blocking, task, loadingText);
            }
            catch (Exception e)
            {
                // The loading text doubles as the log message, and on failure a null or zero
                // result comes back.
                Common.Logging.LoggingManager.LogError<BaseViewModel<TView>>(loadingText, e);
                return default(T);
            }
        }

        #endregion

        #region Commands

        protected ICommand CreateCommand(Action execute)
        {
            return new Command(execute);
        }

        protected ICommand CreateCommand(Action execute, Func<bool> canExecute)
        {
            return new Command(execute, canExecute);
        }

        /// <summary>
        /// A failure of the command is logged and shown as an error toast.
        /// </summary>
        protected ICommand CreateCommand(Func<Task> execute)
        {
            // Command takes an Action, so this lambda runs as async void, and the catch keeps a
            // failure from escaping it.
            return new Command(async () =>
            {
                try
                {
                    await execute();
                }
                catch (Exception e)
                {
                    Common.Logging.LoggingManager.LogError<BaseViewModel<TView>>("Command failed", e);
                    // The exception's message is shown to the user as it is.
                    await this.ToastErrorAsync(e.Message);
                }
            });
        }

        protected ICommand CreateCommand<T>(Action<T> execute, Func<T, bool> canExecute = null)
        {
            // canExecute is passed on only when one is given.
            return canExecute == null ? new Command<T>(execute) : new Command<T>(execute, canExecute);
        }

        /// <summary>
        /// Runs the action once a second has passed without another execution, and only if
        /// canExecute still allows it then.
        /// </summary>
        protected ICommand CreateDelayedCommand(Action execute, Func<bool> canExecute)
        {
            // One ThrottledAction per command, so each execution restarts the one-second wait:
            // taps at 0 s and 0.5 s give a single run at about 1.5 s.
            var throttle = new ThrottledAction();
            // Command discards the task from Throttle, and canExecute is checked on the main
            // thread when the wait ends, not when tapped.
            return new Command(() => throttle.Throttle(() => Forms.Device.BeginInvokeOnMainThreadAsync(() =>
            {
                if (canExecute())
                {
                    execute();
                }

                return Task.FromResult(true);
            }), TimeSpan.FromSeconds(1)));
        }

        #endregion

        #region UI extensions

        protected Task<TResult> DispatchQueryAsync<TQuery, TResult>(TQuery query = null, bool blocking = false)
            where TQuery : class, new()
        {
            return UIExtensions.DispatchQueryAsync<TQuery, TResult>(this, query, blocking);
        }

        protected Task<ICommandResponse> DispatchCommandAsync<T>(T command, bool blocking = false)
        {
            return UIExtensions.DispatchCommandAsync(this, command, blocking);
        }

        protected Task RaiseEventAsync(object @event)
        {
            return UIExtensions.RaiseEventAsync(this, @event);
        }

        protected Task DisplayAlert(string title, string message, string cancel)
        {
            return UIExtensions.DisplayAlert(this, title, message, cancel);
        }

        protected Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return UIExtensions.DisplayAlert(this, title, message, accept, cancel);
        }

        protected IEnumerable<T> GetServices<T>() where T : class
        {
            return UIExtensions.GetServices<T>(this);
        }

        protected Task NavigateTo(Page page)
        {
            return UIExtensions.NavigateTo(this, page);
        }

        protected Task NavigateTo<TPage>() where TPage : Page, new()
        {
            // Each call builds a new page instance.
            return UIExtensions.NavigateTo(this, new TPage());
        }

        #endregion
    }
}
