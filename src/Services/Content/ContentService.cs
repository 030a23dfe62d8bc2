/*
 * Starts the app's data layer in a fixed order: it opens the SQLite database, runs the API info
 * update, then loads four tables into static lists. Callers can poll the isDbReady, isReady and
 * isPreloaded flags, or subscribe to the matching delegates, which fire as each stage ends.
 * GetResource is a separate helper that searches the application's merged resource dictionaries.
 */
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Services.Api;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Database;

namespace ZennoRa.Services.Content;

public class ContentService
{
    private static bool _isReady;
    public static bool isReady => _isReady;
    public delegate void ContentDelegate();
    public static ContentDelegate? onContentLoaded;
    public static ContentDelegate? onDatabaseInitiated;
    public static ContentDelegate? onContentPreloaded;

    private static bool _isPreloaded;
    public static bool isPreloaded => _isPreloaded;

    private static bool _isDbReady;
    public static bool isDbReady => _isDbReady;

    /// <summary>
    /// Null until PreloadDataAsync completes; after that each holds its table's rows as read at
    /// that moment.
    /// </summary>
    public static List<BlinkState>? BlinkStates;
    public static List<Definition>? Definitions;
    public static List<LedData>? Leds;
    public static List<Device>? Devices;

    public static async Task Initialize()
    {
        Console.WriteLine("   >>>>   ContentService Start");
        // Reset so that a repeated Initialize call reports not ready until its own stages finish;
        // _isDbReady is not reset.
        _isReady = false;
        _isPreloaded = false;

        var API = new ApiService();
        Console.WriteLine("   >>>>   AppDatabase Init start");
        // Setup database if it's not already
        await AppDatabase.Instance.Init();
        Console.WriteLine("   >>>>   AppDatabase Init finish");
        _isDbReady = true;
        onDatabaseInitiated?.Invoke();

        Console.WriteLine("   >>>>   API UpdateInfo start");
        // Update main info
        await API.UpdateInfo(false);
        Console.WriteLine("   >>>>   API UpdateInfo finish");
        
        // Handlers run before _isReady is set, so they still see isReady as false.
        onContentLoaded?.Invoke();
        _isReady = true;

        // This should not delay main app flow
        await PreloadDataAsync();
    }

    // Preload data
    private static async Task PreloadDataAsync()
    {
        Console.WriteLine("   >>>>   PreloadDataAsync start");
        // Preload data during splash screen duration
        var deviceTask = AppDatabase.Instance.Devices.ToListAsync();
        var ledTask = AppDatabase.Instance.Leds.ToListAsync();
        var definitionsTask = AppDatabase.Instance.Definitions.ToListAsync();
        var blinkStatesTask = AppDatabase.Instance.BlinkLedStates.ToListAsync();

        // All four queries are started before this await. If any of them fails, none of the lists
        // below is assigned and onContentPreloaded is not raised.
        await Task.WhenAll(deviceTask, ledTask, definitionsTask, blinkStatesTask);

        Devices = await deviceTask;
        Leds = await ledTask;
        Definitions = await definitionsTask;
        BlinkStates = await blinkStatesTask;

        onContentPreloaded?.Invoke();
        _isPreloaded = true;
        Console.WriteLine("   >>>>   PreloadDataAsync finish");
    }

    // Static access to application resources
    public static T? GetResource<T>(string resourceKey)
    {
        // Loop through the merged dictionaries to find the resource
        foreach (var mergedDictionary in Application.Current.Resources.MergedDictionaries)
        {
            // Returns the first match in merged-dictionary order. Keys held only in the top-level
            // Resources dictionary are not searched, and a value of another type makes the cast
            // throw InvalidCastException.
            if (mergedDictionary.TryGetValue(resourceKey, out object value))
            {
                return (T)value;
            }
        }

        // This is null for reference types and the zero value for value types.
        return default; // Resource not found
    }
}
