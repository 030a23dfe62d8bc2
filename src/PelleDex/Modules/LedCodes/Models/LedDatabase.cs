/*
 * Defines JSON-mapped models for LED records, per-LED blink states and LED positions, plus a plain
 * pair of device and definition IDs. LedData turns its color name into on and off colors read from
 * shared resources, and those lookups run on every property read.
 */
using System.Text.Json.Serialization;
using ZennoRa.Services.Content;

namespace PelleDex.Modules.LedCodes.Models;

public class LedData
{
    [JsonPropertyName("id")] public int ID { get; set; }

    [JsonPropertyName("name")] public string Name { get; set; }

    [JsonPropertyName("display_name")] public string DisplayName { get; set; }

    [JsonPropertyName("color")] public string ColorName { get; set; }

    /// <summary>
    /// Matches the lowercase name exactly, so "yellow" gives the Orange resource and any other or
    /// null name falls back to green.
    /// </summary>
    public Color OnColor => ColorName switch
    {
        "green" => ContentService.GetResource<Color>("GreenOn"),
            "red" => ContentService.GetResource<Color>("RedOn"),
            "yellow" => ContentService.GetResource<Color>("OrangeOn"),
            "blue" => ContentService.GetResource<Color>("BlueOn"),
            _ => ContentService.GetResource<Color>("GreenOn"),
    };

    /// <summary>
    /// Uses the same mapping as OnColor, but with the Off resources.
    /// </summary>
    public Color OffColor => ColorName switch
    {
        "green" => ContentService.GetResource<Color>("GreenOff"),
            "red" => ContentService.GetResource<Color>("RedOff"),
            "yellow" => ContentService.GetResource<Color>("OrangeOff"),
            "blue" => ContentService.GetResource<Color>("BlueOff"),
            _ => ContentService.GetResource<Color>("GreenOff"),
    };
}

public class LedState
{
    [JsonPropertyName("led_id")]
    public int LedId { get; set; }

    [JsonPropertyName("led_blink_state_id")]
    public int LedBlinkStateId { get; set; }
    
}

public class LedStructure
{
    [JsonPropertyName("led_id")]
    public int LedId { get; set; }

    [JsonPropertyName("led_position")]
    public int LedPosition { get; set; }
}

public class RecentDefinition
{
    public int DeviceID { get; set; }
    public int DefintionID { get; set; }

}
