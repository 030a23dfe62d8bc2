/*
 * Checks the voltage drop page, where each row shows a cable size, its drop in percent and the
 * remaining voltage. The defaults come from the chosen voltage type, and the rows follow the typed
 * inputs. The test also covers the decimal parser behind those inputs and the spelling out of
 * units for screen readers.
 */
using System.Globalization;
using ZennoRa.Services.Common.Parsers;
using ZennoRa.Services.VoltageDrop.Constants;

namespace ZennoRa.Tests;

public class VoltageDropTests
{
    [Fact]
    public void RowsFollowTheVoltageTypeAndTheInputs()
    {
        using var run = new HostRun(HostRun.NewDataFolder());
        run.Send("tap Voltage Drop", "tap DC", "tap AC - 1 Phase", "type CustomEntryContentPageA 7,5",
            "type CustomEntryContentPageV", "type CustomEntryContentPageV x", "tap AC - 1 Phase", "tap AC - 3 Phase",
            "tap AC - 3 Phase", "tap DC", "type CustomEntryContentPageV 12",
            "tap Voltage drop info icon", "tap Close icon");
        Assert.Equal(0, run.End());

        var dc = run.ScreenAfter("tap Voltage Drop");
        Assert.Contains("{48} | V", dc);
        Assert.Contains("{100} | A", dc);
        Assert.Contains("{20} | M", dc);
        // 48 V less a 1.5% drop leaves 47.3 V. The 2.6% row leaves 46.8 V, and the thinnest size
        // drops more than 100%, so its remaining voltage is held at 0.
        Assert.Contains("120 | 1.5 | 47.3", dc);
        Assert.Contains("70 | 2.6 | 46.8", dc);
        Assert.Contains("1 | 204.2 | 0", dc);
        Assert.Contains("<voltage_selector_blue.png>", dc);
        // The phone is light, and so is the info icon beside the safety note.
        Assert.Contains("<icon_info_button_default_light_theme.png> | Voltage drop above 3%", dc);
        Assert.Contains("AC - 1 Phase | AC - 3 Phase", run.ScreenAfter("tap DC"));

        var ac = run.ScreenAfter("tap AC - 1 Phase");
        Assert.Contains("{230} | V", ac);
        Assert.Contains("{50} | A", ac);
        Assert.Contains("{10} | M", ac);
        // With AC - 1 Phase the defaults change to 230 V, 50 A and 10 m. The thinnest size then
        // leaves 205.5 V, a drop of about 10.7% after rounding.
        Assert.Contains("120 | 0.1 | 229.8", ac);
        Assert.Contains("1 | 10.7 | 205.5", ac);
        var comma = run.ScreenAfter("type CustomEntryContentPageA 7,5");
        // "7,5" is read as 7.5 A, which lowers the thinnest size's drop to 1.6%.
        Assert.Contains("1 | 1.6 | 226.3", comma);
        Assert.Contains("1 | 1.6 | 226.3", run.ScreenAfter("type CustomEntryContentPageV"));
        // An empty voltage or one that does not parse leaves the last valid value and the rows as
        // they were.
        Assert.Contains("1 | 1.6 | 226.3", run.ScreenAfter("type CustomEntryContentPageV x"));

        // nth 1 is the second tap on AC - 3 Phase, whose screen shows the 400 V default.
        var threePhase = run.ScreenAfter("tap AC - 3 Phase", 1);
        Assert.Contains("{400} | V", threePhase);
        Assert.Contains("120 | 0.4 | 398.2", threePhase);

        // No size keeps 12 V under 3 %: the third row is selected and falls in the red band.
        Assert.Contains("<voltage_selector_red.png>", run.ScreenAfter("type CustomEntryContentPageV 12"));

        Assert.Contains("[popup VoltageDropInfoPage]\nCalculations", run.ScreenAfter("tap Voltage drop info icon"));
        Assert.DoesNotContain("[popup", run.ScreenAfter("tap Close icon"));
    }

    [Theory]
    [InlineData("de-DE")]
    [InlineData("en-US")]
    public void DecimalParserTakesACommaOrADotAsTheDecimalMark(string culture)
    {
        // The culture is swapped for the whole process and restored in finally so that later tests
        // run under the original culture.
        var before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(culture);
        try
        {
            Assert.True(DecimalParser.TryParseStringToDecimal("7,5", out var comma));
            Assert.True(DecimalParser.TryParseStringToDecimal("7.5", out var dot));
            Assert.Equal(7.5, comma);
            Assert.Equal(7.5, dot);
            // A negative value is refused even though it parses as a number.
            Assert.False(DecimalParser.TryParseStringToDecimal("-7", out _));
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void UnitsAreSpelledOutForScreenReaders()
    {
        Assert.Equal("Volts", Units.GetFullUnit("V"));
        Assert.Equal("m", Units.GetFullUnit("m"));
        // A known unit is spelled out, an unknown one is returned unchanged, and a blank one gives
        // an empty string.
        Assert.Equal("", Units.GetFullUnit(" "));
    }
}
