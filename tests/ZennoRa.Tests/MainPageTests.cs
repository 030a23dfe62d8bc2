/*
 * Checks the announcement pages, the tile navigation and the theme setting by driving the host.
 * Two runs share one data folder to prove that choices survive a restart. A further test calls
 * ThemeService directly against a preferences file written by hand.
 */
using System.Reflection;
using Host;
using ZennoRa.Services.Theme;

namespace ZennoRa.Tests;

public class MainPageTests
{
    [Fact]
    public void AnnouncementShowsOnceAndTheTilesOpenTheirPages()
    {
        var data = HostRun.NewDataFolder();
        using (var first = new HostRun(data))
        {
            // Three Next taps reach the last announcement page; nth 2 below is the screen after
            // the third Next, which offers Get Started.
            first.Send("tap Next", "tap Next", "tap Next", "tap Get Started", "tap Voltage Drop", "tap Return back icon");
            Assert.Equal(0, first.End());
            Assert.Contains("What's New", first.Output);
            Assert.Contains("Get Started", first.ScreenAfter("tap Next", 2));
            Assert.DoesNotContain("What's New", first.ScreenAfter("tap Get Started"));
            Assert.Contains("[VoltageDrop]", first.ScreenAfter("tap Voltage Drop"));
            Assert.Contains("[MainPage]", first.ScreenAfter("tap Return back icon"));
        }

        // A second run on the same folder with no commands prints only its first screen, which
        // must no longer hold the announcement.
        var second = HostRun.Run(data);
        Assert.Contains("[MainPage]", second);
        Assert.DoesNotContain("What's New", second);
    }

    [Fact]
    public void ThemeChoiceOutlivesARestartAndOnlyAutoFollowsThePhone()
    {
        var data = HostRun.NewDataFolder();
        var first = HostRun.Run(data, "tap Settings icon", "tap Dark", "tap Return back icon");
        // The text before the first "> tap" is the start screen; with the phone light it shows the
        // black LED icon until Dark is chosen.
        Assert.Contains("<icon_led_black.png>", first[..first.IndexOf("> tap", StringComparison.Ordinal)]);
        Assert.Contains("<icon_led_white.png>", first[first.IndexOf("> tap Return back icon", StringComparison.Ordinal)..]);

        using var second = new HostRun(data);
        // After Auto, the phone's dark and light themes switch the icons. After Light is chosen,
        // the last "theme dark" (nth 1 below) must leave the light icons in place.
        second.Send("tap Settings icon", "tap Auto", "tap Return back icon", "theme dark", "theme light",
            "tap Settings icon", "tap Light", "tap Return back icon", "theme dark");
        Assert.Equal(0, second.End());
        Assert.Contains("<icon_led_white.png>", second.Output[..second.Output.IndexOf("> tap", StringComparison.Ordinal)]);
        Assert.Contains("<icon_led_black.png>", second.ScreenAfter("tap Return back icon"));
        Assert.Contains("<icon_led_white.png>", second.ScreenAfter("theme dark"));
        Assert.Contains("<icon_led_black.png>", second.ScreenAfter("theme light"));
        var ignored = second.ScreenAfter("theme dark", 1);
        Assert.Contains("<icon_led_black.png>", ignored);
        Assert.Contains("<braratia_logo_blue.png>", ignored);
    }

    [Theory]
    [InlineData("7", AppTheme.Unspecified)]
    [InlineData("dark", AppTheme.Unspecified)]
    public async Task ThemeServiceReadsTheSavedValue(string stored, AppTheme expected)
    {
        var path = Path.Combine(HostRun.NewDataFolder(), "preferences.json");
        // The theme is written as a JSON string, so neither "7" nor "dark" is read as a theme and
        // both load as Unspecified.
        File.WriteAllText(path, "{\"AppTheme\":\"" + stored + "\"}");
        var preferences = new FilePreferences(path);
        // The non-public static SetDefault is reached by reflection so that ThemeService reads
        // from this file.
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [preferences]);

        Assert.Equal(expected, await ThemeService.LoadTheme());

        // What can't be read is saved back as Auto; what can is left as it was.
        Assert.Equal(stored == "dark" ? 2 : int.Parse(stored), preferences.Get(ThemeService.ThemeKey, -1));
    }
}
