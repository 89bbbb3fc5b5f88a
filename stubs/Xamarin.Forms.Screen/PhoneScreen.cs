// Stand-in for the phone's screen and touch: prints the current page, answers its dialogs from typed input, and turns typed lines into taps, typing and device events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.PushNotification;
using Shiny.Notifications;
using Xamarin.Essentials;
using Xamarin.Essentials.Stub;
using Xamarin.Forms.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Screen
{
    /// <summary>The phone's screen and the user's hands. Creating it makes it FormsHost.Answerer, so dialogs wait for an answer command.</summary>
    public class PhoneScreen : IDialogAnswerer
    {
        /// <summary>The commands, one a line.</summary>
        public const string Help =
            "tap <number|text|AutomationId> [in row <n>] | type <number|placeholder|AutomationId> <text> | toggle <number|AutomationId>\n" +
            "tab <title> | back | answer <button|text|cancel>\n" +
            "gps <lat> <lon> | gps off | gps on | location allow | location deny | network off | network on\n" +
            "push token <t> | push receive <json> | push open <id|json> | tray | tray tap <id> [action]\n" +
            "sleep | resume | quit | screen | help";

        private readonly INotificationManager _notifications;
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private HashSet<ToastConfig> _seenToasts = new HashSet<ToastConfig>();
        private int _lastPush;

        /// <summary>Call after FormsHost.Init; notifications is the tray that `tray` lists and taps (optional).</summary>
        public PhoneScreen(INotificationManager notifications = null)
        {
            _notifications = notifications;
            FormsHost.Answerer = this;
            // The app's requests leave through the phone's network, which `network off` takes away.
            System.Net.Http.HttpClient.DefaultProxy = DeviceState.Network;
        }

        /// <summary>Told "sleep", "resume" or "quit" when typed, on the caller's thread; the caller sends them to the app.</summary>
        public Action<string> Lifecycle { get; set; }

        /// <summary>What the screen shows now, then the toasts that came since the last render.</summary>
        public string Render() => Snapshot() switch { var (body, news) => body + news };

        /// <summary>Performs one command line, waits briefly for the UI thread to settle, and gives a short result or error message.</summary>
        public async Task<string> ExecuteAsync(string line)
        {
            var (command, rest) = Split((line ?? string.Empty).Trim());
            try
            {
                var result = await Perform(command.ToLowerInvariant(), rest);
                await Task.WhenAny(FormsHost.Ui.WhenIdleAsync(), Task.Delay(2000));
                return result;
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }

        /// <summary>
        /// Prints the screen, then runs typed commands until quit or the end of input, printing each result and the
        /// screen after it, and the screen again whenever it changes (checked every 300 ms). An exception that
        /// escapes the app's main-thread work is printed and ends the process with exit code 1, as the phone
        /// closes a crashed app.
        /// </summary>
        public async Task RunAsync(TextReader input, TextWriter output, Action<string> onLifecycle)
        {
            Lifecycle = onLifecycle;
            FormsHost.Ui.Crashed += ex =>
            {
                output.Write($"-- app error: {ex.GetType().Name}: {ex.Message}\n-- the app has ended\n");
                output.Flush();
                Environment.Exit(1);
            };
            string shown = null;
            void Show(bool always)
            {
                var (body, news) = Snapshot();
                if (always || body != shown || news.Length > 0)
                {
                    output.Write("\n" + body + news);
                    output.Flush();
                    shown = body;
                }
            }
            Show(true);
            while (true)
            {
                var reading = Task.Run(input.ReadLine);
                while (await Task.WhenAny(reading, Task.Delay(300)) != reading)
                {
                    Show(false);
                }
                var line = await reading;
                var command = line?.Trim().ToLowerInvariant();
                if (command != null && command != "screen")
                {
                    output.WriteLine("-> " + await ExecuteAsync(line));
                }
                if (command == null || command == "quit")
                {
                    return;
                }
                Show(true);
            }
        }

        public Task<bool> AlertAsync(Page page, AlertArguments alert) =>
            Ask($"alert: {Join(alert.Title, alert.Message)}", new[] { alert.Accept, alert.Cancel }, chosen => chosen == alert.Accept);

        public Task<string> ActionSheetAsync(Page page, ActionSheetArguments sheet) =>
            Ask($"action sheet: {sheet.Title}", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }), chosen => chosen);

        public Task<string> PromptAsync(Page page, PromptArguments prompt) =>
            Ask($"prompt: {Join(prompt.Title, prompt.Message)}{(string.IsNullOrEmpty(prompt.Placeholder) ? string.Empty : $" (placeholder \"{prompt.Placeholder}\")")}",
                null, typed => Same(typed, "cancel") || Same(typed, prompt.Cancel) ? null : typed);

        private Task<string> Perform(string command, string rest)
        {
            var (verb, arg) = Split(rest);
            verb = verb.ToLowerInvariant();
            return (command, verb) switch
            {
                ("", _) => Task.FromResult(string.Empty),
                ("help", _) => Task.FromResult(Help),
                ("screen", _) => Task.FromResult(Render()),
                ("tap", _) => FormsHost.Ui.InvokeAsync(() => Tap(rest)),
                ("type", _) => FormsHost.Ui.InvokeAsync(() => Type(rest)),
                ("toggle", _) => FormsHost.Ui.InvokeAsync(() => Toggle(rest)),
                ("tab", _) => FormsHost.Ui.InvokeAsync(() => Tab(rest)),
                ("back", _) => FormsHost.Ui.InvokeAsync(Back),
                ("answer", _) => Task.FromResult(Answer(rest)),
                ("gps", "on" or "off") => Now(() => { DeviceState.LocationOn = verb == "on"; return $"location services {verb}"; }),
                ("gps", _) => Now(() => { DeviceState.Location = new Location(Number(verb), Number(arg)); return $"position {rest}"; }),
                ("location", "allow" or "deny") => Now(() =>
                {
                    var status = verb == "allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
                    DeviceState.SetPermission<Permissions.LocationWhenInUse>(status);
                    DeviceState.SetPermission<Permissions.LocationAlways>(status);
                    return $"location permission answered {status}";
                }),
                ("network", "on" or "off") => FormsHost.Ui.InvokeAsync(() => { DeviceState.SetNetwork(verb == "on" ? NetworkAccess.Internet : NetworkAccess.None); return $"network {verb}"; }),
                ("push", "token") => Task.Run(() => { CrossPushNotification.SetToken(arg); return "push token set"; }),
                ("push", "receive") => Task.Run(() => $"push {Receive(arg)} shown"),
                ("push", "open") => FormsHost.Ui.InvokeAsync(() => { var id = arg.StartsWith("{", StringComparison.Ordinal) ? Receive(arg) : (int)Number(arg); CrossPushNotification.Open(id); return $"push {id} opened"; }),
                ("tray", "") => Now(TrayList),
                ("tray", "tap") => FormsHost.Ui.InvokeAsync(async () => { var (id, action) = Split(arg); await Tray.Tap((int)Number(id), action.Length > 0 ? action : null); return $"tapped {id}"; }),
                ("sleep" or "resume" or "quit", _) => Now(() => { (Lifecycle ?? throw new InvalidOperationException($"nobody handles {command}"))(command); return $"{command} sent"; }),
                _ => Task.FromResult($"not understood: '{(command + " " + rest).Trim()}'; type help"),
            };
        }

        /// <summary>Reads the screen on the UI thread: the lasting part (page, loading text, dialog) and the news since the last read.</summary>
        private (string Body, string News) Snapshot() =>
            FormsHost.Ui.IsCurrent ? ReadScreen() : FormsHost.Ui.InvokeAsync(ReadScreen).GetAwaiter().GetResult();

        private (string Body, string News) ReadScreen()
        {
            var body = new StringBuilder(ScreenReader.Read(Application.Current).Text);
            body.Append(UserDialogs.Instance.LoadingText is { } loading ? $"-- loading: {loading}\n" : null);
            lock (_dialogs)
            {
                body.Append(_dialogs.LastOrDefault()?.Text);
            }
            var toasts = UserDialogs.Instance.Toasts;
            var news = string.Concat(toasts.Where(t => !_seenToasts.Contains(t)).Select(t => $"-- toast: {t.Message}\n"));
            _seenToasts = new HashSet<ToastConfig>(toasts);
            return (body.ToString(), news);
        }

        private static string Tap(string rest)
        {
            var inRow = Regex.Match(rest, @"^(.*\S)\s+in\s+row\s+(\d+)$", RegexOptions.IgnoreCase);
            var row = inRow.Success ? int.Parse(inRow.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
            var name = inRow.Success ? inRow.Groups[1].Value : rest;
            var target = Single(Find(name, row, "button", "toolbar", "label"), name, row);
            switch (target.Control)
            {
                case Button button when button.IsEnabled:
                    ((IButtonController)button).SendPressed();
                    ((IButtonController)button).SendReleased();
                    ((IButtonController)button).SendClicked();
                    break;
                case ToolbarItem item when item.IsEnabled:
                    ((IMenuItemController)item).Activate();
                    break;
                case Label label when label.IsEnabled:
                    label.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(label));
                    break;
                default:
                    return $"[{target.Number}] {target.Text} is disabled";
            }
            return $"tapped [{target.Number}] {target.Text}";
        }

        /// <summary>The field is named by the longest leading words that name one; the rest is typed into it key by key, between focus and unfocus.</summary>
        private static string Type(string rest)
        {
            var words = rest.Split(' ');
            var count = Enumerable.Range(1, words.Length).Reverse().First(n => n == 1 || Find(string.Join(" ", words.Take(n)), 0, "entry", "editor").Count > 0);
            var name = string.Join(" ", words.Take(count));
            var target = Single(Find(name, 0, "entry", "editor"), name, 0);
            var input = (InputView)target.Control;
            if (!input.IsEnabled || input.IsReadOnly)
            {
                return $"[{target.Number}] can't be typed into";
            }
            var field = (IVisualElementController)input;
            var property = input is Entry ? Entry.TextProperty : Editor.TextProperty;
            field.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            if (!string.IsNullOrEmpty(input.Text))
            {
                field.SetValueFromRenderer(property, string.Empty);
            }
            foreach (var key in string.Join(" ", words.Skip(count)).Take(input.MaxLength))
            {
                field.SetValueFromRenderer(property, input.Text + key);
            }
            field.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return $"typed into [{target.Number}]: \"{input.Text}\"";
        }

        private static string Toggle(string rest)
        {
            var target = Single(Find(rest, 0, "switch"), rest, 0);
            var toggle = (Switch)target.Control;
            if (toggle.IsEnabled)
            {
                ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
            }
            return $"[{target.Number}] switch {(toggle.IsToggled ? "on" : "off")}{(toggle.IsEnabled ? string.Empty : " (disabled)")}";
        }

        private static string Tab(string title)
        {
            var path = FindTab(ScreenReader.Top(Application.Current), title);
            path?.ForEach(step => step.Tabs.CurrentPage = step.Page);
            return path == null ? $"no tab '{title}'" : $"tab {path.Last().Page.Title}";
        }

        /// <summary>The tabs to select, outermost first: a tab in this row, else one nested in the shown tab, else in the others.</summary>
        private static List<(MultiPage<Page> Tabs, Page Page)> FindTab(Page page, string title) => page switch
        {
            NavigationPage navigation => FindTab(navigation.CurrentPage, title),
            MultiPage<Page> tabs => tabs.Children.Where(c => Same(title, c.Title)).Select(c => new List<(MultiPage<Page>, Page)> { (tabs, c) })
                .Concat(tabs.Children.OrderBy(c => c != tabs.CurrentPage).Select(c => FindTab(c, title) is { } path ? Enumerable.Prepend(path, (tabs, c)).ToList() : null))
                .FirstOrDefault(found => found != null),
            _ => null,
        };

        /// <summary>The back button: the top modal page handles it or is closed; with no modal page the main page handles it.</summary>
        private static async Task<string> Back()
        {
            var main = Application.Current.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null && !modal.SendBackButtonPressed())
            {
                await main.Navigation.PopModalAsync();
            }
            return modal != null || main.SendBackButtonPressed() ? "back" : "nothing to go back to (the app would close)";
        }

        private string Answer(string typed)
        {
            lock (_dialogs)
            {
                var dialog = _dialogs.LastOrDefault();
                var answered = dialog?.Answer(typed) == true && _dialogs.Remove(dialog);
                return answered ? $"answered {typed}" : dialog == null ? "no dialog is shown" : $"answer one of: {dialog.Choices}";
            }
        }

        /// <summary>A push notification arrives with the JSON object's members as its data (values as strings, as in a push payload).</summary>
        private int Receive(string json)
        {
            var data = JsonDocument.Parse(json).RootElement.EnumerateObject().ToDictionary(
                p => p.Name, p => (object)(p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
            var id = Interlocked.Increment(ref _lastPush);
            CrossPushNotification.Receive(id, data);
            return id;
        }

        /// <summary>The Shiny tray, then the shown push notifications.</summary>
        private string TrayList()
        {
            var lines = Tray.Tray.Select(n => $"[{n.Id}] {Join(n.Title, n.Message)}{(n.Channel == null ? string.Empty : $" ({n.Channel})")}")
                .Concat(CrossPushNotification.Shown.Select(p => $"push {p.Key}: {string.Join(", ", p.Value.Select(d => $"{d.Key}={d.Value}"))}"))
                .ToList();
            return lines.Count == 0 ? "the tray is empty" : string.Join("\n", lines);
        }

        /// <summary>Shows a dialog until a typed answer picks one of the buttons (or, with no buttons, gives any text) and gives its result.</summary>
        private Task<T> Ask<T>(string text, IEnumerable<string> buttons, Func<string, T> result)
        {
            var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var choices = buttons?.Where(b => b != null).ToList();
            var shown = choices == null ? "<text> | cancel" : string.Join(" | ", choices);
            lock (_dialogs)
            {
                _dialogs.Add(new Dialog($"-- {text}\n   answer: {shown}\n", shown, typed =>
                    (choices == null ? typed : choices.FirstOrDefault(b => Same(typed, b))) is { } chosen && answer.TrySetResult(result(chosen))));
            }
            return answer.Task;
        }

        /// <summary>The targets of the given kinds on the screen now that the name means: by number, else by AutomationId, text or placeholder.</summary>
        private static List<Target> Find(string name, int row, params string[] kinds)
        {
            var candidates = ScreenReader.Read(Application.Current).Targets.Where(t => kinds.Contains(t.Kind) && (row == 0 || t.Row == row)).ToList();
            var found = candidates.Where(t => row == 0 && name == t.Number.ToString(CultureInfo.InvariantCulture)).ToList();
            return found.Count > 0 ? found : candidates.Where(t => Same(name, t.AutomationId) || Same(name, t.Text) || Same(name, t.Hint)).ToList();
        }

        private static Target Single(List<Target> found, string name, int row) => found.Count == 1 ? found[0] : throw new InvalidOperationException(found.Count == 0
            ? $"nothing on the screen is '{name}'{(row > 0 ? $" in row {row}" : string.Empty)}"
            : $"'{name}' is {string.Join(", ", found.Select(t => $"[{t.Number}]"))}: use the number{(row == 0 ? " or 'in row <n>'" : string.Empty)}");

        private INotificationManager Tray => _notifications ?? throw new InvalidOperationException("no notification tray was given");

        private static double Number(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            ? number : throw new FormatException($"'{text}' is not a number");

        private static Task<string> Now(Func<string> act) => Task.FromResult(act());

        private static (string Head, string Tail) Split(string text)
        {
            var parts = text.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            return (parts.Length > 0 ? parts[0] : string.Empty, parts.Length > 1 ? parts[1].Trim() : string.Empty);
        }

        private static bool Same(string typed, string text) => text != null && string.Equals(typed.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);

        private static string Join(string title, string message) => string.Join(": ", new[] { title, message }.Where(t => !string.IsNullOrEmpty(t)));

        /// <summary>A dialog waiting for its answer; Answer takes the typed text and is false when it is not one of the choices.</summary>
        private sealed record Dialog(string Text, string Choices, Func<string, bool> Answer);
    }
}
