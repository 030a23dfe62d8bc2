/*
 * Covers the LED status pages end to end: the LED filters, the definition detail, and the recent
 * lists across a restart. Further tests feed recents in shapes the app does not save. Others map
 * API JSON into Definition and Device, where each LED pair becomes "a-b," text. A last test
 * round-trips a recent list through JsonParser.
 */
using System.Text.Json;
using Json;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;

namespace ZennoRa.Tests;

public class StatusDefinitionsTests
{
    [Fact]
    public void LedFilterDefinitionDetailAndRecentsAcrossARestart()
    {
        var data = HostRun.NewDataFolder();
        using (var run = new HostRun(data))
        {
            // Inverter on plus Overload narrows the list. Adding Low battery matches nothing, and
            // Reset restores all 8. The two taps on the list header first hide and then show its
            // items.
            run.Send("tap Status Definitions", "tap Inverter Charger IC 3000", "tap Inverter on", "tap Overload",
                "tap Low battery", "tap Reset LED filters", "tap LED Definitions - All (8)", "tap LED Definitions - All (8)",
                "tap Overload warning", "tap https://support.example/leds/ic3000/overload-warning",
                "tap Return back icon", "tap Return back icon");
            Assert.Equal(0, run.End());

            var device = run.ScreenAfter("tap Inverter Charger IC 3000");
            Assert.Contains("Inverter Charger IC 3000 | Inverter with built-in charger", device);
            // Before any LED is chosen the Reset button is shown disabled.
            Assert.Contains("Select Active LED's | [Reset (disabled)]", device);
            Assert.Contains("LED Definitions - All (8)", device);
            var pair = run.ScreenAfter("tap Overload");
            Assert.Contains("LED Definitions - All (2)", pair);
            Assert.Contains("Overload warning", pair);
            Assert.Contains("Overload shutdown", pair);
            Assert.DoesNotContain("Inverter running", pair);
            var none = run.ScreenAfter("tap Low battery");
            Assert.Contains("LED combination does not exist", none);
            Assert.Contains("[Reset LED filters]", none);
            Assert.Contains("LED Definitions - All (8)", run.ScreenAfter("tap Reset LED filters"));
            Assert.DoesNotContain("Bulk charging", run.ScreenAfter("tap LED Definitions - All (8)"));
            Assert.Contains("Bulk charging", run.ScreenAfter("tap LED Definitions - All (8)", 1));

            var detail = run.ScreenAfter("tap Overload warning");
            Assert.Contains("[LedDefinition]", detail);
            Assert.Contains("Overload warning | Inverter mode | The AC load is above the rated power. | Solution | " +
                            "Switch off part of the load. | https://support.example/leds/ic3000/overload-warning", detail);
            Assert.Contains("(browser) https://support.example/leds/ic3000/overload-warning",
                run.ScreenAfter("tap https://support.example/leds/ic3000/overload-warning"));
            // Opening one definition adds it to the device's recents, so going back shows a Recent
            // list of 1.
            Assert.Contains("LED Definitions - Recent (1)", run.ScreenAfter("tap Return back icon"));
            // The second Return reaches the device list, which now shows this device under Recent.
            Assert.Contains("Recent\n<image> | Inverter Charger IC 3000", run.ScreenAfter("tap Return back icon", 1));
            Assert.DoesNotContain("(app error)", run.Log);
        }

        // A new run on the same folder must still show the recents saved by the first run.
        using var again = new HostRun(data);
        again.Send("tap Status Definitions", "tap Inverter Charger IC 3000", "tap Low battery warning",
            "tap Return back icon", "tap Return back icon", "tap Battery Charger BC 12/25");
        Assert.Equal(0, again.End());
        Assert.Contains("Recent\n<image> | Inverter Charger IC 3000", again.ScreenAfter("tap Status Definitions"));
        Assert.Contains("LED Definitions - Recent (1)", again.ScreenAfter("tap Inverter Charger IC 3000"));
        // An empty subtitle and solution are not shown.
        Assert.Contains("Low battery warning | The battery voltage is close to the shutdown level. | https://",
            again.ScreenAfter("tap Low battery warning"));
        // The definition opened in this run joins the saved one, so the count is 2.
        Assert.Contains("LED Definitions - Recent (2)", again.ScreenAfter("tap Return back icon"));
        var twoLeds = again.ScreenAfter("tap Battery Charger BC 12/25");
        Assert.Contains("LED Definitions - All (3)", twoLeds);
        // No Reset button appears in either state for this device.
        Assert.DoesNotContain("[Reset", twoLeds);
    }

    [Fact]
    public void StoredRecentsThatNoLongerFitLeaveThePagesWorking()
    {
        // A recent device that the content no longer holds, and a recent definition list that is
        // not the object the app saves.
        var data = HostRun.NewDataFolder();
        // Values are stored as JSON text. The device list names 99, which the content lacks, next
        // to 1. The definition list is a bare array rather than the object the app writes.
        File.WriteAllText(Path.Combine(data, "preferences.json"), JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["RecentDeviceListStorage"] = """{"RecentDeviceListStorage":[99,1]}""",
            ["RecentDefinitionStorage2"] = "[201]"
        }));
        using var run = new HostRun(data);
        run.Send("tap Status Definitions", "tap Battery Charger BC 12/25", "tap Charging", "tap Return back icon");
        Assert.Equal(0, run.End());

        // Only device 1 shows as recent, so unknown ids are skipped instead of failing the page.
        Assert.Contains("Recent\n<image> | Inverter Charger IC 3000", run.ScreenAfter("tap Status Definitions"));
        Assert.Contains("[DeviceLeds]", run.ScreenAfter("tap Battery Charger BC 12/25"));
        // The unreadable definition list does not count: after one definition is viewed, the
        // recent count is 1.
        Assert.Contains("LED Definitions - Recent (1)", run.ScreenAfter("tap Return back icon"));
        Assert.DoesNotContain("(app error)", run.Log);
    }

    /// <summary>
    /// The API payloads in these tests are read with the Web serializer defaults.
    /// </summary>
    private static readonly JsonSerializerOptions Api = new(JsonSerializerDefaults.Web);

    [Fact]
    public void DefinitionsKeepTheLedStatesTheApiSends()
    {
        var sent = JsonSerializer.Deserialize<NetworkDefinition>(
            """{"id":105,"title":"Overload warning","subtitle":"","error_level_id":2,"error_level_name":"Warning","device_id":1,"links":"https://x.example/a","ledStates":[{"led_id":5,"led_blink_state_id":2},{"led_id":6,"led_blink_state_id":4}]}""",
            Api)!;

        var definition = Definition.ConvertNetworkDefinition(sent);

        // Each LED pair is written as id-state followed by a comma, the last one included:
        // (5,2),(6,4) gives "5-2,6-4,".
        Assert.Equal("5-2,6-4,", definition.formattedLedStates);
        Assert.Equal(2, definition.ErrorId);
        Assert.Equal(1, definition.DeviceId);
        Assert.Equal(new[] { (5, 2), (6, 4) }, definition.GetLedStates().Select(s => (s.LedId, s.LedBlinkStateId)));
        // A Definition with no LED states yields an empty list instead of throwing.
        Assert.Empty(new Definition().GetLedStates());
    }

    [Fact]
    public void DevicesKeepTheLedStructureTheApiSends()
    {
        var sent = JsonSerializer.Deserialize<NetworkDevice>(
            """{"id":2,"name":"Battery Charger BC 12/25","subtitle":"Mains battery charger","active":true,"device_type_id":2,"led_structure":[{"led_id":9,"led_position":0},{"led_id":10,"led_position":4}]}""",
            Api)!;

        var device = Device.ConvertNetworkDevice(sent);

        Assert.Equal("9-0,10-4,", device.formattedLedStructure);
        Assert.Equal("Mains battery charger", device.SubTitle);
        Assert.True(device.Active);
        Assert.Equal(new[] { (9, 0), (10, 4) }, device.GetLedStructure().Select(s => (s.LedId, s.LedPosition)));
        // No image was sent, so the device has no image source.
        Assert.Null(device.GetImageSource());
    }

    [Fact]
    public void JsonParserReadsASavedRecentListBackAsBoxedDoubles()
    {
        // A saved recent list is written and read back.
        var saved = JsonParser.ToJson(new Dictionary<string, object> { ["RecentDeviceListStorage"] = new List<double> { 2, 1 } });

        var read = JsonParser.FromJson(saved)!;

        // Numbers come back as boxed doubles inside a List<object>, so callers must cast each
        // item.
        Assert.Equal(new[] { 2d, 1d }, ((List<object>)read["RecentDeviceListStorage"]).Cast<double>());
        // A top-level array yields null, while an empty string throws a JsonException.
        Assert.Null(JsonParser.FromJson("[1, 2]"));
        Assert.ThrowsAny<JsonException>(() => JsonParser.FromJson(""));
    }
}
