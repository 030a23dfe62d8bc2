// The phone's part, played headless: a UI thread with its message loop, the animation ticker, and
// the Essentials services that Android would give the app (preferences, files, display, device,
// theme, screen reader, browser).
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Maui.Animations;

namespace Host;

/// <summary>The UI thread: everything the app posts back runs here, one item at a time.</summary>
public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread = Thread.CurrentThread;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Post(_ => { try { d(state); } finally { done.Set(); } }, null);
        done.Wait();
    }

    public bool Dispatch(Action action) { _queue.Add(action); return true; }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action), TaskScheduler.Default);
        return true;
    }

    /// <summary>
    /// Timers are not supported and this throws, whereas MAUI's platform dispatchers return a
    /// working IDispatcherTimer.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher GetForCurrentThread() => this;

    /// <summary>Runs what the app has posted until the time is up or the condition holds.</summary>
    public void RunFor(int milliseconds, Func<bool>? until = null)
    {
        var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
        while (until?.Invoke() != true)
        {
            var left = end - DateTime.UtcNow;
            if (left <= TimeSpan.Zero) return;
            if (!_queue.TryTake(out var action, left)) return;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("(app error) " + e);
            }
        }
    }
}

/// <summary>Animation frames, posted to the UI thread about sixty times a second.</summary>
public sealed class LoopTicker(UiLoop loop) : ITicker
{
    private Timer? _timer;
    private int _pending;

    public bool IsRunning => _timer != null;
    public bool SystemEnabled => true;
    public Action? Fire { get; set; }
    public int MaxFps { get; set; } = 60;

    public void Start() => _timer ??= new Timer(_ =>
    {
        if (Interlocked.Exchange(ref _pending, 1) == 0)
            loop.Post(_ => { _pending = 0; Fire?.Invoke(); }, null);
    }, null, 0, 1000 / MaxFps);

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }
}

/// <summary>What the app's handlers and animations ask the platform for.</summary>
public sealed class HostServices(IServiceProvider inner, IAnimationManager animations, UiLoop loop) : IServiceProvider
{
    public object? GetService(Type serviceType) =>
        serviceType == typeof(IAnimationManager) ? animations
        : serviceType == typeof(IDispatcher) ? loop
        : inner.GetService(serviceType);
}

/// <summary>Stands where Android's handlers stand, so that the app and window find their context.</summary>
public sealed class HostHandler(IMauiContext context) : IElementHandler
{
    /// <summary>
    /// PlatformView is always null, and UpdateValue and Invoke ignore their arguments, whereas an
    /// Android handler maps them onto a native view.
    /// </summary>
    public object? PlatformView => null;
    public IElement? VirtualView { get; private set; }
    public IMauiContext? MauiContext { get; private set; } = context;
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>Preferences kept in a JSON file in the app data folder.</summary>
public sealed class FilePreferences(string path) : IPreferences
{
    private readonly Dictionary<string, string> _values =
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))! : new();

    /// <summary>
    /// sharedName is ignored throughout, so every named store shares one dictionary, unlike MAUI
    /// Preferences, which keeps a separate store per sharedName.
    /// </summary>
    public bool ContainsKey(string key, string? sharedName = null) => _values.ContainsKey(key);

    public void Remove(string key, string? sharedName = null) { _values.Remove(key); Save(); }

    public void Clear(string? sharedName = null) { _values.Clear(); Save(); }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        _values[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
        Save();
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        _values.TryGetValue(key, out var value)
            ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
            : defaultValue;

    private void Save() => File.WriteAllText(path, JsonSerializer.Serialize(_values));
}

public sealed class HostFileSystem(string dataDirectory) : IFileSystem
{
    public string CacheDirectory => Path.Combine(dataDirectory, "cache");
    public string AppDataDirectory => dataDirectory;
    /// <summary>
    /// Package files are read from the program's own folder, whereas MAUI on Android reads them
    /// from the app package's assets.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>A portrait phone, 1080 x 2400.</summary>
public sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; } = new(1080, 2400, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    /// <summary>
    /// Subscriptions are dropped and the event is never raised, unlike MAUI, which raises it when
    /// the display info changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

public sealed class PhoneDevice : IDeviceInfo
{
    public string Model => "Headless phone";
    public string Manufacturer => "stubs/Host";
    public string Name => "Headless phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>The app's identity and the phone's system theme, Light until the host is told otherwise.</summary>
public sealed class PhoneAppInfo : IAppInfo
{
    public string PackageName => "com.zennora.app";
    public string Name => "ZennoRa";
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public string BuildString => "1";
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme { get; set; } = AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

public sealed class PrintingScreenReader(TextWriter screen) : ISemanticScreenReader
{
    public void Announce(string text) => screen.WriteLine("(screen reader) " + text);
}

public sealed class PrintingLauncher(TextWriter screen) : ILauncher
{
    /// <summary>
    /// Every URI counts as openable and opening one only prints it. File requests always report
    /// false, whereas MAUI hands them to another app.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { screen.WriteLine("(browser) " + uri); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
