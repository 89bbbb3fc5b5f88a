// Stand-in for Xamarin.Forms.Forms.Init and FormsAppCompatActivity.LoadApplication on Android: sets up Forms and shows an app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Host
{
    /// <summary>
    /// Answers the dialogs that pages show (DisplayAlert, DisplayActionSheet, DisplayPromptAsync).
    /// </summary>
    public interface IDialogAnswerer
    {
        /// <summary>True for the accept button, false for cancel.</summary>
        Task<bool> AlertAsync(Page page, AlertArguments alert);

        /// <summary>The text of the button chosen.</summary>
        Task<string> ActionSheetAsync(Page page, ActionSheetArguments sheet);

        /// <summary>The text entered, or null for cancel.</summary>
        Task<string> PromptAsync(Page page, PromptArguments prompt);
    }

    /// <summary>
    /// The platform's part for Xamarin.Forms on a headless host: Init once, then Attach the app on the UI thread.
    /// </summary>
    public static class FormsHost
    {
        private static readonly object Gate = new object();
        private static readonly ConditionalWeakTable<Page, Page> Hooked = new ConditionalWeakTable<Page, Page>();
        private static readonly List<Action<IDialogAnswerer>> Waiting = new List<Action<IDialogAnswerer>>();
        private static IDialogAnswerer _answerer;

        /// <summary>The app's main thread.</summary>
        public static UiThread Ui { get; private set; }

        /// <summary>The services given to Device.PlatformServices.</summary>
        public static HostPlatformServices Platform { get; private set; }

        /// <summary>
        /// Who answers dialogs. Dialogs shown while none is set wait and go to the next one set.
        /// </summary>
        public static IDialogAnswerer Answerer
        {
            get => _answerer;
            set
            {
                Action<IDialogAnswerer>[] waiting;
                lock (Gate)
                {
                    _answerer = value;
                    waiting = value == null ? Array.Empty<Action<IDialogAnswerer>>() : Waiting.ToArray();
                    if (value != null)
                    {
                        Waiting.Clear();
                    }
                }
                foreach (var deliver in waiting)
                {
                    Ui.Post(_ => deliver(value), null);
                }
            }
        }

        /// <summary>
        /// Starts the UI thread and sets what Forms.Init would. Later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (Gate)
            {
                if (Ui != null)
                {
                    return;
                }
                Ui = new UiThread();
                Platform = new HostPlatformServices(Ui);
            }
            Device.PlatformServices = Platform;
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();

            MessagingCenter.Subscribe<Page, AlertArguments>(Gate, Page.AlertSignalName,
                (page, args) => Deliver(async answerer => args.SetResult(await answerer.AlertAsync(page, args))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Gate, Page.ActionSheetSignalName,
                (page, args) => Deliver(async answerer => args.SetResult(await answerer.ActionSheetAsync(page, args))));
            MessagingCenter.Subscribe<Page, PromptArguments>(Gate, Page.PromptSignalName,
                (page, args) => Deliver(async answerer => args.SetResult(await answerer.PromptAsync(page, args))));
        }

        /// <summary>
        /// Shows the app as LoadApplication would: enables its pages, follows navigation to send
        /// Appearing/Disappearing, then starts it and makes its main page appear. Call on the UI thread.
        /// </summary>
        public static void Attach(Application app)
        {
            app.DescendantAdded += (sender, e) => Enable(e.Element);
            app.ModalPushed += (sender, e) =>
            {
                Enable(e.Modal);
                Top(app, e.Modal)?.SendDisappearing();
                e.Modal.SendAppearing();
            };
            app.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Top(app, e.Modal)?.SendAppearing();
            };
            Enable(app);
            app.SendStart();
            app.MainPage?.SendAppearing();
        }

        /// <summary>
        /// Hands a dialog to the answerer on the UI thread, or keeps it until one is set.
        /// </summary>
        private static void Deliver(Action<IDialogAnswerer> deliver)
        {
            IDialogAnswerer answerer;
            lock (Gate)
            {
                answerer = _answerer;
                if (answerer == null)
                {
                    Waiting.Add(deliver);
                    return;
                }
            }
            Ui.Post(_ => deliver(answerer), null);
        }

        /// <summary>
        /// The page shown under the given modal: the modal below it, else the main page.
        /// </summary>
        private static Page Top(Application app, Page modal) =>
            app.MainPage?.Navigation.ModalStack.LastOrDefault(p => p != modal) ?? app.MainPage;

        /// <summary>
        /// Marks the element and everything under it platform-enabled and hooks the navigation of its pages.
        /// </summary>
        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element is Page page && !Hooked.TryGetValue(page, out _))
            {
                Hooked.Add(page, page);
                Hook(page);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray())
            {
                Enable(child);
            }
        }

        private static void Hook(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                    {
                        stack[stack.Count - 2].SendDisappearing();
                    }
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                    {
                        popped.SendDisappearing();
                    }
                    navigation.RootPage?.SendAppearing();
                };
            }
            if (page is MultiPage<Page> multi)
            {
                var shown = multi.CurrentPage;
                multi.CurrentPageChanged += (sender, e) =>
                {
                    shown?.SendDisappearing();
                    shown = multi.CurrentPage;
                    shown?.SendAppearing();
                };
            }
        }
    }
}
