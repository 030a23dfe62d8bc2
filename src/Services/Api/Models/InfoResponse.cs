/*
 * Shape of the full JSON payload read by FetchInfo; attributes map the differently named keys, and
 * each collection starts empty, so a missing field yields no rows.
 */
using System.Text.Json.Serialization;
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Services.Common.Models;

namespace ZennoRa.Services.Api.Models;

public class InfoResponse
{
    [JsonPropertyName("blinkledStates")] public Dictionary<string, string> BlinkLedStates { get; set; } = new();
    public string Info { get; set; } = string.Empty;

    public List<LedData> Leds { get; set; } = [];

    [JsonPropertyName("error_levels")] public Dictionary<string, string> ErrorLevels { get; set; } = new();
    public List<NetworkDevice> Devices { get; set; } = [];
    public List<NetworkDefinition> Definitions { get; set; } = [];
}
