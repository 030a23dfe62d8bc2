/*
 * Downloads LED reference data from a JSON web API and replaces the local database copy with it.
 * UpdateInfo compares the API's version string with the stored last update and stops unless the
 * two differ or an update is forced. Otherwise it fetches the full info, clears the device,
 * definition, blink-state and LED tables, inserts the converted rows, and then records the new
 * version. Both fetch methods return null on any exception, so UpdateInfo exits before touching
 * the database.
 */
using System.Net.Http.Json;
using ZennoRa.Services.Api.Models;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Database;
using ZennoRa.Services.Database.Models;

namespace ZennoRa.Services.Api;

public class ApiService
{
    /// <summary>
    /// Shared by both fetch methods; the endpoint constants are relative paths, so this client
    /// needs a BaseAddress.
    /// </summary>
    private readonly HttpClient _client;
    private const string ApiUrl = "https://toolkit-api.example";
    private const string InfoEndpoint = "leds/api/led_combinations";
    private const string VersionEndpoint = "leds/api/led_combinations/api_version";

    public static string API_URL => ApiUrl;

    /// <summary>
    /// The supplied client is used as is; no base address or headers are added here.
    /// </summary>
    public ApiService(HttpClient client)
    {
        _client = client;
    }

    public ApiService()
    {
        _client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("TOOLKIT_API_URL") ?? ApiUrl)
        };

        _client.DefaultRequestHeaders.Accept.Add(
            new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        _client.DefaultRequestHeaders.Add("X-Requested-With", "xmlhttprequest");
    }

    public async Task UpdateInfo(bool forceUpdate = false)
    {
        var database = AppDatabase.Instance;
        var version = await FetchVersion();
        var lastUpdate = await database.LastUpdate();

        // Without a version there is nothing to compare, so a failed version request leaves stored
        // data untouched.
        if (version == null) return;

        // A null lastUpdate (nothing stored yet) or forceUpdate always leads to a download;
        // otherwise equal version strings skip it.
        if (lastUpdate != null && lastUpdate.Version == version.ApiVersion && forceUpdate == false) return;

        var info = await FetchInfo();

        // Returning here keeps the old rows, because the tables are cleared only after the info
        // has arrived.
        if (info == null) return;

        await database.Devices.DeleteAsync(_ => true);
        await database.Definitions.DeleteAsync(_ => true);
        await database.BlinkLedStates.DeleteAsync(_ => true);
        await database.Leds.DeleteAsync(_ => true);

        var devices = new List<Device>();

        info.Devices.ForEach(dev => { devices.Add(Device.ConvertNetworkDevice(dev)); });

        // Only devices whose converted Active flag is true are stored; the rest are dropped.
        await database.Connection.InsertAllAsync(devices.Where(p => p.Active));

        var definitions = new List<Definition>();

        info.Definitions.ForEach(def => { definitions.Add(Definition.ConvertNetworkDefinition(def)); });

        await database.Connection.InsertAllAsync(definitions);

        var blinkLedStates = new List<BlinkState>();

        foreach (var pair in info.BlinkLedStates)
        {
            // Keys must be integer text; for example, the pair ("3", s) becomes Id 3 with s as its
            // Sequence.
            var state = new BlinkState
            {
                Id = int.Parse(pair.Key),
                Sequence = pair.Value
            };

            blinkLedStates.Add(state);
        }

        await database.Connection.InsertAllAsync(blinkLedStates);
        await database.Connection.InsertAllAsync(info.Leds);
        // Clearing Updates first leaves a single row, so LastUpdate returns this version on the
        // next call.
        await database.Updates.DeleteAsync(_ => true);
        await database.Connection.InsertAsync(new Update { Time = DateTime.UtcNow, Version = version.ApiVersion });
    }

    public async Task<InfoResponse?> FetchInfo()
    {
        try
        {
            // Any failure, including HTTP errors and malformed JSON, lands in the catch and
            // returns null without logging.
            return await _client.GetFromJsonAsync<InfoResponse>(InfoEndpoint);
        }
        catch (Exception)
        {
        }

        return null;
    }

    public async Task<VersionResponse?> FetchVersion()
    {
        try
        {
            return await _client.GetFromJsonAsync<VersionResponse>(VersionEndpoint);
        }
        catch (Exception e)
        {
            // Unlike FetchInfo, this method writes the exception to the console before returning
            // null.
            Console.WriteLine("ToolkitApiService >>>" + e);
        }

        return null;
    }
}
