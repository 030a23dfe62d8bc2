/*
 * Calculates the voltage drop and the voltage left at the load for each conductor size shown by
 * CustomScroller, for DC, single-phase AC or three-phase AC. Each entry's TextChanged handler
 * stores the raw text in a field and recalculates. Picking a dropdown option writes that option's
 * default amps, volts and metres into the entries. A calculation parses the three fields, builds a
 * drop percentage and a resulting voltage for every size, pushes both lists to the scroller and
 * selects a row. On short displays the layout is rewrapped so that it scrolls under the header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Mopups.Services;
using ZennoRa.Services.Common.Parsers;
using ZennoRa.Services.VoltageDrop.Constants;

namespace ZennoRa.Pages;

public partial class VoltageDrop : ContentPage
{
    /// <summary>
    /// Raw entry texts, stored unparsed and read by CalculateResultingVoltageAndDrop.
    /// </summary>
    private string Current;
    private string Voltage;
    private string CableLength;

    public VoltageDrop()
    {
        InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, false);

        // Input handlers are attached before the dropdown is filled, so the default texts written
        // when the first option is selected can reach the fields.
        CheckDeviceHeight();
        InitializeInputFields();
        InitializeDropDownOptions();
    }

    public StackLayout PublicEntriesLayout => EntriesLayout;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Header.OnContentPageAppeared();
        CustomScroller.OnContentPageAppeared();
        // Recalculates each time the page is shown, so the scroller matches the current inputs.
        await CalculateResultingVoltageAndDrop();
    }

    private void CheckDeviceHeight()
    {
        // Useful when we have smaller screen sizes
        if (DeviceDisplay.MainDisplayInfo.Height < 1400)
        {
            var scrollView = new ScrollView();
            InputsRow.Height = 350;
            ResultsRow.Height = 350;

            // MainLayout moves into the ScrollView while Header goes into the grid's Auto row, so
            // the header stays fixed above the scrolling content; the new grid then replaces the
            // page content.
            scrollView.Content = MainLayout;

            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new() { Height = GridLength.Auto },
                    new() { Height = GridLength.Star }
                }
            };
            grid.Add(Header);
            grid.SetRow(Header, 0);
            grid.Add(scrollView);
            grid.SetRow(scrollView, 1);

            Content = grid;
        }
    }

    private void InitializeInputFields()
    {
        CustomEntryContentPageV.TextChanged += async (sender, args) =>
        {
            Voltage = args.NewTextValue;
            await CalculateResultingVoltageAndDrop();
        };

        CustomEntryContentPageA.TextChanged += async (sender, args) =>
        {
            Current = args.NewTextValue;
            await CalculateResultingVoltageAndDrop();
        };

        CustomEntryContentPageM.TextChanged += async (sender, args) =>
        {
            CableLength = args.NewTextValue;
            await CalculateResultingVoltageAndDrop();
        };
    }

    private async void InitializeDropDownOptions()
    {
        CustomDropDown.PropertyChanged += (sender, e) =>
        {
            // A new selection resets all three inputs to that system's defaults.
            if (e.PropertyName == "SelectedOption") SetDefaultInputValues();
        };

        CustomDropDown.Options = new ObservableCollection<string> { "DC", "AC - 1 Phase", "AC - 3 Phase" };
        CustomDropDown.SelectedOption = CustomDropDown.Options[0];
    }

    private async void VoltageDropClicked(object sender, EventArgs e)
    {
        await MopupService.Instance.PushAsync(new VoltageDropInfoPage());
    }

    public void SetDefaultInputValues()
    {
        switch (CustomDropDown.SelectedOption)
        {
            case "DC":
                CustomEntryContentPageA.Text = "100";
                CustomEntryContentPageV.Text = "48";
                CustomEntryContentPageM.Text = "20";
                break;
            case "AC - 1 Phase":
                CustomEntryContentPageA.Text = "50";
                CustomEntryContentPageV.Text = "230";
                CustomEntryContentPageM.Text = "10";
                break;
            case "AC - 3 Phase":
                CustomEntryContentPageA.Text = "100";
                CustomEntryContentPageV.Text = "400";
                CustomEntryContentPageM.Text = "50";
                break;
        }
    }

    /// <summary>
    /// Returns early, leaving the scroller unchanged, if any field is empty or fails to parse, or
    /// if the option is not one of the three known names.
    /// </summary>
    public async Task CalculateResultingVoltageAndDrop()
    {
        if (string.IsNullOrEmpty(Current) || string.IsNullOrEmpty(Voltage) || string.IsNullOrEmpty(CableLength))
            return;

        if (!DecimalParser.TryParseStringToDecimal(Current, out double current) ||
            !DecimalParser.TryParseStringToDecimal(Voltage, out double voltage) ||
            !DecimalParser.TryParseStringToDecimal(CableLength, out double cableLength))
            return;

        var voltageDropList = new List<double>();
        var resultingVoltageList = new List<double>();

        switch (CustomDropDown.SelectedOption)
        {
            case "DC":
                // Both result lists follow the order of conductorSizeList, and each size must be a
                // key in the tables, since the dictionary indexer throws on a missing key.
                foreach (double size in CustomScroller.conductorSizeList)
                {
                    // The factor 2 covers the outgoing and return conductors; for example 100 A,
                    // 20 m and a resistance of 0.5 give 100*20*2*0.5/1000 = 2 V.
                    var drop = current * cableLength * 2 * Resistance.ResistanceDictionary[size] / 1000;
                    AddResult(drop, voltage, resultingVoltageList, voltageDropList);
                }
                break;
            case "AC - 1 Phase":
                foreach (double size in CustomScroller.conductorSizeList)
                {
                    var drop = current * cableLength * 2 *
                               CalculateImpedance(Resistance.ResistanceDictionary[size],
                                   Reactance.ReactanceACDictionary[size]) / 1000;
                    AddResult(drop, voltage, resultingVoltageList, voltageDropList);
                }
                break;
            case "AC - 3 Phase":
                foreach (double size in CustomScroller.conductorSizeList)
                {
                    // Three-phase uses √3 in place of 2 for the line-to-line drop.
                    var drop = current * cableLength * Math.Sqrt(3) *
                               CalculateImpedance(Resistance.ResistanceDictionary[size],
                                   Reactance.ReactanceACDictionary[size]) / 1000;
                    AddResult(drop, voltage, resultingVoltageList, voltageDropList);
                }
                break;
            default:
                return;
        }

        CustomScroller.PopulateResultingVoltageList(resultingVoltageList);
        await CustomScroller.PopulateVoltageDropList(voltageDropList);
        CustomScroller.SelectEntry(DeterminePosition(voltageDropList));
    }

    private static void AddResult(double drop, double voltage, List<double> resultingVoltageList,
        List<double> voltageDropList)
    {
        var dropPercentage = drop / voltage * 100;
        var resultingVoltage = voltage - drop;
        // The resulting voltage is floored at 0 when the drop exceeds the supply, but the
        // percentage is not capped, so it can go above 100.
        resultingVoltageList.Add(Math.Round(resultingVoltage > 0 ? resultingVoltage : 0, 1));
        voltageDropList.Add(Math.Round(dropPercentage, 1));
    }

    /// <summary>
    /// Picks the index with the largest drop still under 3%, based on the rounded percentages. For
    /// drops [8.1, 5.2, 3.4, 2.1, 1.3] the result is 3. If no drop is under 3%, the default 2 is
    /// kept, and a best match at index 0 or 1 is raised to 2.
    /// </summary>
    private int DeterminePosition(List<double> voltageDropList)
    {
        var position = 2;
        var highestAcceptedDrop = double.MinValue;

        for (var i = 0; i < voltageDropList.Count; i++)
        {
            var drop = voltageDropList[i];
            if (drop < 3 && drop > highestAcceptedDrop)
            {
                highestAcceptedDrop = drop;
                position = i;
            }
        }

        if (position < 2) position = 2;

        return position;
    }

    private static double CalculateImpedance(double resistance, double reactance)
    {
        // Magnitude of the complex impedance, √(R² + X²).
        return Math.Sqrt(Math.Pow(resistance, 2) + Math.Pow(reactance, 2));
    }
}
