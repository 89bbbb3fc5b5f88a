// Stand-in for Xamarin.Forms.Platform.Android's platform services (timers, ticker, sizes, device info, system styles).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Host
{
    /// <summary>
    /// What Xamarin.Forms asks of the platform (Device.PlatformServices), answered on a headless host.
    /// </summary>
    public class HostPlatformServices : IPlatformServices
    {
        private readonly UiThread _ui;

        public HostPlatformServices(UiThread ui)
        {
            _ui = ui;
        }

        public string RuntimePlatform { get; set; } = Device.Android;

        public OSAppTheme RequestedTheme { get; set; } = OSAppTheme.Light;

        /// <summary>
        /// The addresses passed to Device.OpenUri, in order.
        /// </summary>
        public ConcurrentQueue<Uri> OpenedUris { get; } = new ConcurrentQueue<Uri>();

        /// <summary>
        /// Set once the app asked to quit.
        /// </summary>
        public bool QuitRequested { get; private set; }

        public bool IsInvokeRequired => !_ui.IsCurrent;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

        /// <summary>
        /// Calls back on the UI thread after each interval for as long as the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new HostTicker(this);

        /// <summary>
        /// Android's default text sizes in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 17;
            }
        }

        /// <summary>
        /// A rough measure with no renderer: 8 units per character of text, one or two 20-unit lines.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var width = Math.Max(((view as Label)?.Text ?? (view as Button)?.Text ?? string.Empty).Length * 8, 40);
            return width > widthConstraint ? new SizeRequest(new Size(widthConstraint, 40)) : new SizeRequest(new Size(width, 20));
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromException<Stream>(new NotSupportedException($"No network for images on the host: {uri}"));

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the host.");

        public void OpenUriAction(Uri uri) => OpenedUris.Enqueue(uri);

        public void QuitApplication() => QuitRequested = true;

        /// <summary>
        /// Drives animations: a 16 ms frame timer whose signals run on the UI thread.
        /// </summary>
        private sealed class HostTicker : Ticker
        {
            private readonly HostPlatformServices _services;
            private Timer _timer;

            public HostTicker(HostPlatformServices services)
            {
                _services = services;
            }

            protected override void EnableTimer() =>
                _timer = new Timer(_ => _services.BeginInvokeOnMainThread(() => SendSignals(-1)), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>
    /// A 360x640 phone screen at scale 3.
    /// </summary>
    public class HostDeviceInfo : Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// The platform's text styles, so {DynamicResource TitleStyle} and the like resolve.
    /// </summary>
    public class HostSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) => resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }
}
