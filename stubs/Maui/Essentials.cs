// Stands in for MAUI Essentials (Preferences, FileSystem, Connectivity, Vibration, DeviceInfo, Permissions, MainThread),
// MAUI hosting (MauiApp, MauiAppBuilder, UseMauiApp), the Entry handler mapper, CommunityToolkit.Maui
// (UseMauiCommunityToolkit, EventToCommandBehavior) and the Android types the app uses under #if ANDROID.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Input;
using Maui.Host;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        /// <summary>The app data folder: MAUI_APPDATA, else ~/.local/share/TorraRex.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("MAUI_APPDATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "TorraRex");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>Preferences kept in preferences.json in the app data folder.</summary>
    public static class Preferences
    {
        static readonly object gate = new();
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static JsonObject Load() => File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject ?? new() : new();

        public static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                var node = Load()[key];
                if (node == null) return defaultValue;
                // Any JSON-serializable type is read here, and a value that fails to deserialize
                // gives the default, whereas MAUI Preferences supports only a fixed set of
                // primitive types and throws for others.
                try { return node.Deserialize<T>(); } catch (Exception) { return defaultValue; }
            }
        }

        public static void Set<T>(string key, T value)
        {
            lock (gate)
            {
                var o = Load();
                o[key] = JsonSerializer.SerializeToNode(value);
                File.WriteAllText(FilePath, o.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }
    /// <summary>The handheld is on WiFi with Internet.</summary>
    public static class Connectivity
    {
        sealed class Impl : IConnectivity
        {
            public NetworkAccess NetworkAccess => NetworkAccess.Internet;
            public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];
        }
        public static IConnectivity Current { get; } = new Impl();
        public static NetworkAccess NetworkAccess => Current.NetworkAccess;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Current.ConnectionProfiles;
    }
}

namespace Microsoft.Maui.Devices
{
    public enum DeviceType { Unknown, Physical, Virtual }
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new("Android");
        public override string ToString() => Name;
    }
    public readonly record struct DeviceIdiom(string Name)
    {
        public static DeviceIdiom Phone { get; } = new("Phone");
        public override string ToString() => Name;
    }
    public interface IDeviceInfo
    {
        string Model { get; }
        string Manufacturer { get; }
        string Name { get; }
        string VersionString { get; }
        Version Version { get; }
        DevicePlatform Platform { get; }
        DeviceIdiom Idiom { get; }
        DeviceType DeviceType { get; }
    }
    /// <summary>A physical Android 13 handheld.</summary>
    public static class DeviceInfo
    {
        sealed class Impl : IDeviceInfo
        {
            public string Model => Android.OS.Build.Model;
            public string Manufacturer => "Zebra Technologies";
            public string Name => "Colector TC26";
            public string VersionString => "13";
            public Version Version => new(13, 0);
            public DevicePlatform Platform => DevicePlatform.Android;
            public DeviceIdiom Idiom => DeviceIdiom.Phone;
            public DeviceType DeviceType => DeviceType.Physical;
        }
        public static IDeviceInfo Current { get; } = new Impl();
    }
    public interface IVibration { void Vibrate(); void Vibrate(double duration); void Cancel(); }
    /// <summary>Vibrating does nothing on the console.</summary>
    public static class Vibration
    {
        sealed class Impl : IVibration { public void Vibrate() { } public void Vibrate(double duration) { } public void Cancel() { } }
        public static IVibration Default { get; } = new Impl();
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }
    /// <summary>Every permission is granted.</summary>
    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Bluetooth : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    /// <summary>The app's one thread is the console host's.</summary>
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (ConsoleHost.Current is { } h) h.Post(action); else action();
        }
        /// <summary>
        /// The task is already complete even when the action was only posted to the host, unlike
        /// MAUI, whose task finishes after the action has run on the main thread.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action) { BeginInvokeOnMainThread(action); return Task.CompletedTask; }
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IFontCollection { IFontCollection AddFont(string filename, string alias = null); }

    public sealed class MauiApp
    {
        internal MauiApp(IServiceProvider services) { Services = services; }
        public IServiceProvider Services { get; }
        /// <summary>
        /// useDefaults is ignored and the builder starts with an empty service collection, whereas
        /// MAUI registers its default services here.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();
    }

    public sealed class MauiAppBuilder
    {
        /// <summary>
        /// AddFont registers nothing and only returns the collection for chaining, unlike MAUI,
        /// which records the font file under its alias.
        /// </summary>
        sealed class Fonts : IFontCollection { public IFontCollection AddFont(string filename, string alias = null) => this; }
        public IServiceCollection Services { get; } = new ServiceCollection();
        public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configure) { configure?.Invoke(new Fonts()); return this; }
        public MauiApp Build() => new(Services.BuildServiceProvider());
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiApp<TApp>(this Microsoft.Maui.Hosting.MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<IApplication, TApp>();
            return builder;
        }
    }
}

namespace Microsoft.Maui.Handlers
{
    /// <summary>The Entry's native side: its PlatformView raises the key presses the console host sends.</summary>
    public class EntryHandler
    {
        public static EntryMapper Mapper { get; } = new();
        internal EntryHandler(Entry entry)
        {
            VirtualView = entry;
            entry.Handler = this;
            foreach (var (_, action) in Mapper.Actions) action(this, entry);
        }
        public Entry VirtualView { get; }
        public Android.Widget.EditText PlatformView { get; } = new();
    }

    public sealed class EntryMapper
    {
        internal readonly List<(string, Action<EntryHandler, Entry>)> Actions = new();
        public void AppendToMapping(string key, Action<EntryHandler, Entry> method) => Actions.Add((key, method));
    }
}

namespace Android.Views
{
    public enum Keycode { Unknown = 0, Tab = 61, Enter = 66 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public class KeyEvent(KeyEventActions action, Keycode code)
    {
        public KeyEventActions Action { get; } = action;
        public Keycode KeyCode { get; } = code;
    }
    public class View
    {
        public class KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public Keycode KeyCode { get; } = keyCode;
            public KeyEvent Event { get; } = e;
        }
        public event EventHandler<KeyEventArgs> KeyPress;
        /// <summary>Sends one key event; true when a listener handled it.</summary>
        internal bool SendKey(Keycode code, KeyEventActions action)
        {
            var e = new KeyEventArgs(false, code, new KeyEvent(action, code));
            KeyPress?.Invoke(this, e);
            return e.Handled;
        }
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View { }
}

namespace Android.Content
{
    public class ContentResolver { }
    public class Context { public ContentResolver ContentResolver { get; } = new(); }
}

namespace Android.App
{
    public static class Application { public static Android.Content.Context Context { get; } = new(); }
}

namespace Android.OS
{
    public static class Build { public static string Model => "TC26"; }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// This gives a fixed id for android_id and null for any other name, whereas Android
            /// reads the value from the device's secure settings.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? "7f3a9c2e41b8d605" : null;
        }
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// The builder comes back unchanged, while the real CommunityToolkit.Maui call registers
        /// the toolkit's services.
        /// </summary>
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiCommunityToolkit(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(value is true);
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => !(value is true);
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>Runs Command when the named event of the control it is attached to is raised.</summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public string EventName { get; set; }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public object CommandParameter { get => Get<object>(); set => Set(value); }

        /// <summary>
        /// No OnDetachingFrom override removes this handler, unlike the toolkit behavior, which
        /// unsubscribes when detached.
        /// </summary>
        protected override void OnAttachedTo(VisualElement bindable)
        {
            var ev = bindable.GetType().GetEvent(EventName ?? "") ?? throw new ArgumentException($"EventToCommandBehavior: Couldn't resolve the event '{EventName}'");
            var handler = GetType().GetMethod(nameof(OnTriggerHandled), BindingFlags.NonPublic | BindingFlags.Instance);
            ev.AddEventHandler(bindable, Delegate.CreateDelegate(ev.EventHandlerType, this, handler));
        }

        protected virtual void OnTriggerHandled(object sender = null, object eventArgs = null)
        {
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
}
