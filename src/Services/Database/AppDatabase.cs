/*
 * Holds one shared SQLite connection to a database file in the app data folder and exposes each
 * table as a query property. Init must complete before any table property is used, because every
 * property reads the connection that Init creates. Init opens the file and creates the seven
 * tables. LastUpdate reads the newest Update row.
 */
using System.Linq.Expressions;
using SQLite;
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Database.Models;

namespace ZennoRa.Services.Database;

public class AppDatabase
{
    private static AppDatabase? _instance;
    /// <summary>
    /// Created on first access; Init also assigns itself here.
    /// </summary>
    public static AppDatabase Instance => _instance ?? (_instance = new AppDatabase());
    private SQLiteAsyncConnection? _database;
    public SQLiteAsyncConnection Connection => _database;
    /// <summary>
    /// Each access builds a new query on the connection. Before Init has run, these properties
    /// throw NullReferenceException.
    /// </summary>
    public AsyncTableQuery<Update> Updates => _database.Table<Update>();
    public AsyncTableQuery<Device> Devices => _database.Table<Device>();
    public AsyncTableQuery<LedData> Leds => _database.Table<LedData>();
    public AsyncTableQuery<Definition> Definitions => _database.Table<Definition>();
    public AsyncTableQuery<RecentDefinition> RecentDefinitions => _database.Table<RecentDefinition>();
    public AsyncTableQuery<BlinkState> BlinkLedStates => _database.Table<BlinkState>();
    public AsyncTableQuery<AppFlag> Flags => _database.Table<AppFlag>();

    public async Task Init()
    {
        // Returns at once when the connection already exists, even if an earlier call is still
        // creating the tables.
        if (_database is not null)
        {
            // If the database is already initialized, do nothing
            return;
        }

        // CreateTableAsync creates a missing table and adds missing columns to an existing one, so
        // rerunning Init on an existing file keeps its data.
        _database = new SQLiteAsyncConnection(DatabaseConstants.DatabasePath, DatabaseConstants.Flags);

        Console.WriteLine("Creating tables...");
        // Create tables
        await _database.CreateTableAsync<Update>();
        Console.WriteLine("Created Update table...");
        await _database.CreateTableAsync<Device>();
        Console.WriteLine("Created Device table...");
        await _database.CreateTableAsync<Definition>();
        Console.WriteLine("Created Definition table...");
        await _database.CreateTableAsync<LedData>();
        Console.WriteLine("Created LedData table...");
        await _database.CreateTableAsync<RecentDefinition>();
        Console.WriteLine("Created RecentDefinition table...");
        await _database.CreateTableAsync<BlinkState>();
        Console.WriteLine("Created BlinkState table...");
        await _database.CreateTableAsync<AppFlag>();
        Console.WriteLine("Created AppFlag table...");

        _instance = this;
    }

    public async Task<Update?> LastUpdate()
    {
        // Gives the newest row by Time, or null when the Updates table is empty.
        return await Updates.OrderByDescending(x => x.Time).FirstOrDefaultAsync();
    }
}

public class DatabaseConstants
{
    public const string DatabaseFilename = "PelleDex.db3";
    /// <summary>
    /// SharedCache lets connections in the same process share one cache.
    /// </summary>
    public const SQLite.SQLiteOpenFlags Flags =
        // open the database in read/write mode
        SQLite.SQLiteOpenFlags.ReadWrite |
        // create the database if it doesn't exist
        SQLite.SQLiteOpenFlags.Create |
        // enable multi-threaded database access
        SQLite.SQLiteOpenFlags.SharedCache;
    /// <summary>
    /// Resolved on each read by joining the platform's app data directory with PelleDex.db3.
    /// </summary>
    public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
}
