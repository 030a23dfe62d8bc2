/*
 * Checks the first screen of a fresh run, the start-up log line, and that the device list shows
 * only the content's active devices.
 */
namespace ZennoRa.Tests;

public class StartTests
{
    [Fact]
    public void StartsOnTheMainPageAndListsTheActiveDevicesOfTheContent()
    {
        using var run = new HostRun(HostRun.NewDataFolder());
        run.Send("tap Status Definitions");
        Assert.Equal(0, run.End());

        // The text before the first "> tap" is the start screen printed before any command.
        var main = run.Output[..run.Output.IndexOf("> tap", StringComparison.Ordinal)];
        Assert.Contains("[MainPage]", main);
        Assert.Contains("Status Definitions |", main);
        Assert.Contains("Voltage Drop |", main);
        Assert.Contains("Temperature Derating |", main);
        Assert.Contains("What's New", main);
        Assert.Contains("PreloadDataAsync finish", run.Log);

        var devices = run.ScreenAfter("tap Status Definitions");
        Assert.Contains("Devices (2)", devices);
        Assert.Contains("Inverter Charger IC 3000", devices);
        Assert.Contains("Battery Charger BC 12/25", devices);
        // The content holds this device but it is not listed, since only active devices appear.
        Assert.DoesNotContain("Solar Controller SC 75/15", devices);
    }
}
