/*
 * Tests the settings page's content checks. The first test points the host at a copied content
 * file through TOOLKIT_CONTENT and raises that file's version during the run. This makes the page
 * offer an update, and the device list then grows. The second test points the API at an address
 * that cannot be reached and checks the failure popup.
 */
using System.Text.Json.Nodes;

namespace ZennoRa.Tests;

public class SettingsTests
{
    [Fact]
    public void UpdateDownloadsTheNewContentRelease()
    {
        var content = Path.Combine(HostRun.NewDataFolder(), "content.json");
        // The file is copied into a fresh folder because the test rewrites it while the host is
        // running.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "content.json"), content);
        using var run = new HostRun(HostRun.NewDataFolder(), ("TOOLKIT_CONTENT", content));
        run.Send("tap Settings icon", "tap Return back icon", "wait 1");
        var settings = run.ScreenAfter("tap Settings icon");
        Assert.Contains("Content version: 2026.12.1 | Last update: ", settings);
        Assert.Contains("Up to date", settings);
        Assert.Contains("[Update (disabled)]", settings);
        run.ScreenAfter("tap Return back icon");

        var release = JsonNode.Parse(File.ReadAllText(content))!;
        // The version goes from 2026.12.1 to 2026.12.2, and a copy of the second device is added
        // with id 9 and a new name. After the update the device list counts 3 instead of 2.
        release["api_version"] = "2026.12.2";
        var device = release["devices"]![1]!.DeepClone();
        device["id"] = 9;
        device["name"] = "Battery Charger BC 24/15";
        release["devices"]!.AsArray().Add(device);
        File.WriteAllText(content, release.ToJsonString());

        run.Send("tap Settings icon", "tap Update", "tap close_white.png", "tap Return back icon", "tap Status Definitions");
        Assert.Equal(0, run.End());
        // nth 1 is the second visit to Settings, made after the file changed.
        var available = run.ScreenAfter("tap Settings icon", 1);
        Assert.Contains("Update available: 2026.12.2", available);
        Assert.Contains("[Update]", available);
        var updated = run.ScreenAfter("tap Update");
        Assert.Contains("[popup StatusUpdatePopup]", updated);
        Assert.Contains("Data is updated successfully", updated);
        Assert.Contains("Content version: 2026.12.2", updated);
        Assert.Contains("Up to date", updated);
        Assert.DoesNotContain("[popup", run.ScreenAfter("tap close_white.png"));
        var devices = run.ScreenAfter("tap Status Definitions");
        Assert.Contains("Devices (3)", devices);
        Assert.Contains("Battery Charger BC 24/15", devices);
    }

    [Fact]
    public void AnUnreachableContentApiIsReportedAndItsPopupClosesWithSettings()
    {
        // A request to this local address is expected to fail, so the content check reports an
        // error and no devices load.
        using var run = new HostRun(HostRun.NewDataFolder(), ("TOOLKIT_API_URL", "http://127.0.0.1:9/"));
        run.Send("tap Status Definitions", "tap Return back icon", "tap Settings icon", "tap Return back icon");
        Assert.Equal(0, run.End());
        Assert.Contains("Devices (0)", run.ScreenAfter("tap Status Definitions"));
        var settings = run.ScreenAfter("tap Settings icon");
        Assert.Contains("[popup StatusUpdatePopup]", settings);
        Assert.Contains("Unable to check updates. Please try again", settings);
        // The message is asserted in two forms, with and without the full stop.
        Assert.Contains("Unable to check updates Please try again", settings);
        Assert.Contains("[Update (disabled)]", settings);
        Assert.DoesNotContain("[popup", run.ScreenAfter("tap Return back icon"));
    }
}
