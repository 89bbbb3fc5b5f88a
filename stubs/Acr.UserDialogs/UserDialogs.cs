// Stand-in for Acr.UserDialogs: alerts and prompts shown through the current Xamarin.Forms page; loading text and toasts kept for the screen host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Alerts, confirmations and prompts go to Application.Current.MainPage on the main thread,
    /// so whoever answers the page's dialogs answers them. The loading indicator and toasts have
    /// no page equivalent: LoadingText and Toasts hold them, and Changed tells when they change.
    /// </summary>
    public class UserDialogs
    {
        /// <summary>
        /// How many toasts Toasts keeps.
        /// </summary>
        public const int ToastsKept = 20;

        private readonly List<ToastConfig> _toasts = new List<ToastConfig>();

        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Raised after the loading text or the toasts change.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// The loading indicator's text while it is shown (empty when shown without text), null
        /// when hidden.
        /// </summary>
        public string LoadingText { get; private set; }

        public MaskType LoadingMask { get; private set; }

        /// <summary>
        /// The latest toasts, oldest first.
        /// </summary>
        public IReadOnlyList<ToastConfig> Toasts
        {
            get
            {
                lock (_toasts)
                {
                    return _toasts.ToList();
                }
            }
        }

        public void ShowLoading(string title, MaskType maskType)
        {
            LoadingText = title ?? string.Empty;
            LoadingMask = maskType;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void HideLoading()
        {
            LoadingText = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Toast(string message)
        {
            Toast(new ToastConfig(message));
        }

        public void Toast(ToastConfig config)
        {
            lock (_toasts)
            {
                _toasts.Add(config);
                if (_toasts.Count > ToastsKept)
                {
                    _toasts.RemoveAt(0);
                }
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the message with an OK button and returns without waiting for it.
        /// </summary>
        public void Alert(string message)
        {
            OnMainPage(page => page.DisplayAlert(null, message, "OK"));
        }

        public Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
        {
            return OnMainPage(page => page.DisplayAlert(title, message, okText, cancelText));
        }

        public async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var text = await OnMainPage(page => page.DisplayPromptAsync(config.Title, config.Message));
            return new PromptResult(text != null, text);
        }

        /// <summary>
        /// Runs a dialog on the current main page from the main thread and gives its answer.
        /// </summary>
        private static Task<T> OnMainPage<T>(Func<Page, Task<T>> dialog)
        {
            var answer = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    answer.SetResult(await dialog(Application.Current.MainPage));
                }
                catch (Exception ex)
                {
                    answer.SetException(ex);
                }
            });
            return answer.Task;
        }

        private static Task OnMainPage(Func<Page, Task> dialog)
        {
            return OnMainPage(async page =>
            {
                await dialog(page);
                return true;
            });
        }
    }
}
