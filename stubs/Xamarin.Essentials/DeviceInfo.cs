// Stand-in for Xamarin.Essentials 1.8.1 DeviceInfo, Battery, Clipboard and AppInfo: describe the host as a phone.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xamarin.Essentials.Stub;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone: an Android phone that is really this (virtual) host.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Model => RuntimeInformation.OSDescription;

        public static string Manufacturer => "Stand-in host";

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _name ?? string.Empty;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _name ?? string.Empty;
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    /// <summary>
    /// The host has no battery: full, on mains power.
    /// </summary>
    public static class Battery
    {
        public static double ChargeLevel => 1.0;

        public static BatteryState State => BatteryState.NotPresent;

        public static BatteryPowerSource PowerSource => BatteryPowerSource.AC;
    }

    public enum BatteryState
    {
        Unknown,
        Charging,
        Discharging,
        Full,
        NotCharging,
        NotPresent
    }

    public enum BatteryPowerSource
    {
        Unknown,
        Battery,
        AC,
        Usb,
        Wireless
    }

    /// <summary>
    /// Keeps the copied text on the device (DeviceState.ClipboardText).
    /// </summary>
    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            DeviceState.ClipboardText = text;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The app's version, read from the version of the program that runs it.
    /// </summary>
    public static class AppInfo
    {
        private static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        /// <summary>Major.Minor.Build, e.g. "1.0.0".</summary>
        public static string VersionString => Version.ToString(3);

        /// <summary>The build number (the version's revision).</summary>
        public static string BuildString => Math.Max(Version.Revision, 0).ToString();
    }
}
