/*
 * Checks the three temperature-derating calculators through the host's sliders and against the
 * service's tables. A derated value is the rated value times the table's fraction at the chosen
 * temperature, and a rated value is the derated value divided by it. The tables are keyed by exact
 * temperatures, so a slider snaps before lookup, and the hottest band falls to zero. On the power
 * pages the W figure is 0.8 of the VA figure: 500 VA gives 400 W, 3000 VA gives 2400 W and 250 VA
 * gives 200 W.
 */
using ZennoRa.Services.TemperatureDerating.Services;

namespace ZennoRa.Tests;

public class TemperatureDeratingTests
{
    [Fact]
    public void TheThreeCalculatorsFollowTheirSlidersAndTables()
    {
        using var run = new HostRun(HostRun.NewDataFolder());
        // The sliders are set in order. Each screen's values depend on the earlier settings on the
        // same page, such as the rated current of 100 A still being in force when the temperature
        // moves to 50 °C.
        run.Send("tap Temperature Derating", "tap Inverter / Chargers",
            "slide OperatingTemperatureSlider 45", "slide RatedPowerSlider 5", "slide OperatingTemperatureSlider 70",
            "tap Charger", "slide RatedCurrentSlider 100", "slide OperatingTemperatureSlider 50", "slide DeratedCurrentSlider 31",
            "tap Return back icon", "tap Inverters", "slide OperatingTemperatureSlider 43", "slide OperatingTemperatureSlider 70",
            "tap Return back icon", "tap Chargers", "slide RatedCurrentSlider 80", "slide OperatingTemperatureSlider 55");
        Assert.Equal(0, run.End());

        var menu = run.ScreenAfter("tap Temperature Derating");
        Assert.Contains("Inverter / Chargers", menu);
        Assert.Contains("Inverters", menu);
        Assert.Contains("Chargers", menu);

        var inverter = run.ScreenAfter("tap Inverter / Chargers");
        Assert.Contains("[Inverter] | [Charger]", inverter);
        Assert.Contains("0-25 | °C", inverter);
        Assert.Contains("500 | VA | 400 | W", inverter);
        Assert.Contains("Derated power\n400 | W", inverter);
        Assert.DoesNotContain("Rated current", inverter);
        // At 45 °C the inverter table keeps 342 of 400 W. 2400 W at the same temperature gives
        // 2052 W, the same fraction.
        Assert.Contains("Derated power\n342 | W", run.ScreenAfter("slide OperatingTemperatureSlider 45"));
        var rated = run.ScreenAfter("slide RatedPowerSlider 5");
        Assert.Contains("3000 | VA | 2400 | W", rated);
        Assert.Contains("Derated power\n2052 | W", rated);
        Assert.Contains("(screen reader) 3000 volt-amperes or 2400 Watt has been set for rated power", rated);
        var hottest = run.ScreenAfter("slide OperatingTemperatureSlider 70");
        Assert.Contains(">65 | °C", hottest);
        // Above 65 °C the table gives zero, so the derated power is 0 W.
        Assert.Contains("Derated power\n0 | W", hottest);

        var charger = run.ScreenAfter("tap Charger");
        Assert.Contains("0-25 | °C", charger);
        Assert.Contains("Rated current\n6 | A", charger);
        Assert.DoesNotContain("Rated power", charger);
        Assert.Contains("Derated current\n100 | A", run.ScreenAfter("slide RatedCurrentSlider 100"));
        // At 50 °C a rated 100 A charger keeps 62 A.
        Assert.Contains("Derated current\n62 | A", run.ScreenAfter("slide OperatingTemperatureSlider 50"));
        // Moving the derated slider works backwards: 31 A at 50 °C divided by the same fraction
        // gives a rated 50 A.
        Assert.Contains("Rated current\n50 | A", run.ScreenAfter("slide DeratedCurrentSlider 31"));

        var inverters = run.ScreenAfter("tap Inverters");
        Assert.DoesNotContain("[Inverter]", inverters);
        Assert.Contains("0-25 | °C", inverters);
        Assert.Contains("250 | VA | 200 | W", inverters);
        Assert.Contains("Derated power\n200 | W", inverters);
        // The slider snaps to 5 degree steps.
        var snapped = run.ScreenAfter("slide OperatingTemperatureSlider 43");
        Assert.Contains("45 | °C", snapped);
        // 43 °C snaps to 45 °C, where 200 W derates to 171 W, the same fraction as on the combined
        // page.
        Assert.Contains("Derated power\n171 | W", snapped);
        Assert.Contains(">65 | °C", run.ScreenAfter("slide OperatingTemperatureSlider 70", 1));

        var chargers = run.ScreenAfter("tap Chargers");
        // The dedicated chargers' first band runs to 40 °C instead of 25 °C.
        Assert.Contains("0-40 | °C", chargers);
        Assert.Contains("Rated current\n1 | A", chargers);
        Assert.Contains("Derated current\n1 | A", chargers);
        Assert.DoesNotContain("Rated power", chargers);
        Assert.Contains("Derated current\n80 | A", run.ScreenAfter("slide RatedCurrentSlider 80"));
        // At 55 °C a rated 80 A charger keeps 49 A.
        Assert.Contains("Derated current\n49 | A", run.ScreenAfter("slide OperatingTemperatureSlider 55"));
    }

    [Fact]
    public void DeratingComesFromTheTablesAtTheirTemperatures()
    {
        var inverters = TemperatureDeratingService.InvertersDeratingPercentage;

        // The same 45 °C fraction applied to 1600 gives 1368.
        Assert.Equal(1368, TemperatureDeratingService.CalculateDeratedValue(45, 1600, inverters));
        // 42 is not a key of the table, so the lookup throws and callers must snap the temperature
        // first.
        Assert.Throws<KeyNotFoundException>(() => TemperatureDeratingService.CalculateDeratedValue(42, 1600, inverters));
        Assert.Throws<KeyNotFoundException>(() =>
            TemperatureDeratingService.CalculateDeratedValue(25, 10, TemperatureDeratingService.DedicatedChargersDeratingPercentage));
        Assert.Equal(50, TemperatureDeratingService.CalculateRatedValue(50, 31, TemperatureDeratingService.ChargersDeratingPercentage));
        // The fraction at 70 °C is zero, so dividing by it gives positive infinity instead of
        // throwing.
        Assert.Equal(double.PositiveInfinity, TemperatureDeratingService.CalculateRatedValue(70, 100, inverters));
    }

    [Fact]
    public void DeratedRangesRunFromTheRatedValuesToZeroAtTheTableEdges()
    {
        var rated = TemperatureDeratingService.DeratedPowerDedicatedInvertersRangeValues;
        var inverters = TemperatureDeratingService.InvertersDeratingPercentage;

        var coolest = TemperatureDeratingService.CalculateDeratedValuesRange(25, rated, inverters);
        var hottest = TemperatureDeratingService.CalculateDeratedValuesRange(70, rated, inverters);

        // At the coolest key the VA range equals the rated values and the W range is 0.8 of each.
        Assert.Equal(rated, coolest["VA"]);
        Assert.Equal(rated.Select(value => value * 0.8), coolest["W"]);
        Assert.All(hottest["VA"].Concat(hottest["W"]), value => Assert.Equal(0, value));
    }
}
