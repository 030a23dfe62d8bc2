/*
 * Drives a page that converts between rated and temperature-derated power or current for the
 * selected menu item. The constructor configures the sliders for one of three item types and wires
 * each slider's SlideEvent to a handler. The handlers recompute linked values through the derating
 * service, using the table held in _currentDictionary and the rounded operating temperature. For
 * the charger/inverter item, the device toggle feeds SelectedDevice, and OnSelectedDevice swaps
 * the visible sections, the temperature range and the table. Handlers update each other's sliders
 * and labels, so the order of assignments and invocations decides what each label shows.
 */
using ZennoRa.Services.TemperatureDerating;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using static ZennoRa.Components.CustomToggle.CustomToggle;
using ZennoRa.Services.TemperatureDerating.Constants;
using DeviceType = ZennoRa.Services.TemperatureDerating.Constants.DeviceType;
using static ZennoRa.Services.TemperatureDerating.Services.TemperatureDeratingService;

namespace ZennoRa.Pages
{
    public partial class TemperatureDerating : ContentPage
    {
        /// <summary>
        /// Menu item passed in at construction; its Type selects which sections, slider ranges and
        /// tables the page uses.
        /// </summary>
        private readonly TemperatureDeratingMenuItem _selectedItem;
        /// <summary>
        /// Derating table, keyed by integer temperature, that is passed to every calculation. The
        /// constructor or OnSelectedDevice sets it, and it stays unset for an unrecognised item
        /// type.
        /// </summary>
        private Dictionary<int, decimal> _currentDictionary;
        /// <summary>
        /// Starts as Inverter. Toggle clicks write to it, and for the charger/inverter item its
        /// changes drive OnSelectedDevice.
        /// </summary>
        public ReactiveProperty<DeviceType> SelectedDevice { get; } = new ReactiveProperty<DeviceType>(DeviceType.Inverter);

        /// <summary>
        /// Tells the derated-current handler whether it may overwrite the rated-current label. It
        /// starts false, the rated-current handler clears it before chaining, and the derated
        /// handler sets it at the end of each call.
        /// </summary>
        private bool _isDeratedCurrentDrag;
        /// <summary>
        /// Guards the font shrink in OnAppearing, because the shrink multiplies the current size
        /// and would compound on every appearance.
        /// </summary>
        private bool _ratedPowerLabelsShrunk;

        public TemperatureDerating(TemperatureDeratingMenuItem item)
        {
            InitializeComponent();
            // Toggle entries map the enum's name to the enum value, which the click handler casts
            // back to DeviceType.
            SelectedDeviceToggle.PopulateToggle(new Dictionary<string, object>()
            {
                { DeviceType.Inverter.ToString(), DeviceType.Inverter },
                { DeviceType.Charger.ToString(), DeviceType.Charger }
            });

            SelectedDeviceToggle.onClick += value =>
            {
                var newSelectedDevice = (DeviceType)value;
                SelectedDevice.Value = newSelectedDevice;
            }; 
            
            _selectedItem = item;
            Title = _selectedItem.Name;

            Header.Title = _selectedItem.Name;
            // Only the combined charger/inverter item lets the user switch device; the other types
            // are fixed to one device kind.
            SelectedDeviceToggle.IsVisible = _selectedItem.Type == TemperatureDeratingMenuItemType.ChargerInverter;


            switch (_selectedItem.Type)
            {
                case TemperatureDeratingMenuItemType.ChargerInverter:
                    RatedCurrentSlider.Maximum = 200;
                    RatedCurrentSlider.Minimum = 6;
                    RatedCurrentSlider.SlideEvent += BarSliderRatedCurrentSliderValueChanged;
                    RatedCurrentValue.Text = RatedCurrentSlider.Minimum.ToString();

                    DeratedCurrentSlider.Maximum = 200;
                    DeratedCurrentSlider.Minimum = 0;
                    DeratedCurrentSlider.SlideEvent += BarSliderDeratedCurrentSliderValueChanged;
                    DeratedCurrentValue.Text = DeratedCurrentSlider.Minimum.ToString();

                    // The power sliders work on indices: Maximum is Count - 1, and positions refer
                    // to entries of the value range.
                    RatedPowerSlider.ValueRange = DeratedPowerInvertersChargersRangeValues;
                    RatedPowerSlider.Maximum = DeratedPowerInvertersChargersRangeValues.Count - 1;
                    RatedPowerSlider.Minimum = 0;
                    RatedPowerSlider.SlideEvent += BarSliderRatedPowerSliderValueChanged;
                    RatedPowerValueVA.Text = DeratedPowerInvertersChargersRangeValues[0].ToString();
                    // Watts are derived as 80% of volt-amperes; for example, 1000 VA shows 800 W.
                    RatedPowerValueW.Text = (DeratedPowerInvertersChargersRangeValues[0] * 0.8).ToString();

                    DeratedPowerSlider.Maximum = DeratedPowerInvertersChargersRangeValues.Count - 1;
                    DeratedPowerSlider.Minimum = 0;
                    DeratedPowerSlider.SlideEvent += BarSliderDeratedPowerSliderValueChanged;
                    DeratedPowerValue.Text = DeratedPowerSlider.Minimum.ToString();

                    // Reactive.Bindings pushes the current value on subscribe by default, so
                    // OnSelectedDevice runs at once for Inverter. That call configures the
                    // temperature slider and table, which this case does not set itself.
                    SelectedDevice.Subscribe(deviceType => OnSelectedDevice(deviceType));
                    break;
                case TemperatureDeratingMenuItemType.DedicatedInverters:
                    DeratedCurrentSection.IsVisible = false;
                    RatedCurrentSection.IsVisible = false;
                    DeratedPowerSection.IsVisible = true;
                    RatedPowerSection.IsVisible = true;

                    OperatingTemperatureSlider.Maximum = 70;
                    OperatingTemperatureSlider.Minimum = 25;
                    OperatingTemperatureSlider.SlideEvent += OperatingTemperatureSliderValueChanged;
                    OperatingTemperatureSlider.Steps = 5;
                    // At the minimum, the label shows a range from zero, so a minimum of 25 reads
                    // "0-25".
                    OperatingTemperatureValue.Text = "0" + "-" + OperatingTemperatureSlider.Minimum.ToString();

                    RatedPowerSlider.ValueRange = DeratedPowerDedicatedInvertersRangeValues;
                    RatedPowerSlider.Maximum = DeratedPowerDedicatedInvertersRangeValues.Count - 1;
                    RatedPowerSlider.Minimum = 0;
                    RatedPowerSlider.SlideEvent += BarSliderRatedPowerSliderValueChanged;
                    RatedPowerValueVA.Text = DeratedPowerDedicatedInvertersRangeValues[0].ToString();
                    RatedPowerValueW.Text = (DeratedPowerDedicatedInvertersRangeValues[0] * 0.8).ToString();

                    DeratedPowerSlider.Maximum = DeratedPowerDedicatedInvertersRangeValues.Count - 1;
                    DeratedPowerSlider.Minimum = 0;
                    DeratedPowerSlider.SlideEvent += BarSliderDeratedPowerSliderValueChanged;
                    DeratedPowerValue.Text = DeratedPowerSlider.Minimum.ToString();

                    // DedicatedInverters uses the inverter derating table, and ShoreCurrentChargers
                    // uses the dedicated-charger table.
                    _currentDictionary = InvertersDeratingPercentage;
                    // The derated power follows the table at the lowest temperature from the start.
                    OperatingTemperatureSlider.SlideEvent.Invoke(OperatingTemperatureSlider.Minimum);
                    break;
                // No initial temperature invocation happens here, so the derated current keeps its
                // minimum text until a slider moves.
                case TemperatureDeratingMenuItemType.ShoreCurrentChargers:
                    DeratedCurrentSection.IsVisible = true;
                    RatedCurrentSection.IsVisible = true;
                    DeratedPowerSection.IsVisible = false;
                    RatedPowerSection.IsVisible = false;

                    OperatingTemperatureSlider.Maximum = 65;
                    OperatingTemperatureSlider.Minimum = 40;
                    OperatingTemperatureSlider.SlideEvent += OperatingTemperatureSliderValueChanged;
                    OperatingTemperatureSlider.Steps = 5;
                    OperatingTemperatureValue.Text = "0" + "-" + OperatingTemperatureSlider.Minimum.ToString();

                    RatedCurrentSlider.Maximum = 100;
                    RatedCurrentSlider.Minimum = 1;
                    RatedCurrentSlider.SlideEvent += BarSliderRatedCurrentSliderValueChanged;
                    RatedCurrentValue.Text = RatedCurrentSlider.Minimum.ToString();

                    DeratedCurrentSlider.Maximum = 100;
                    DeratedCurrentSlider.Minimum = 1;
                    DeratedCurrentSlider.SlideEvent += BarSliderDeratedCurrentSliderValueChanged;
                    DeratedCurrentValue.Text = DeratedCurrentSlider.Minimum.ToString();

                    _currentDictionary = DedicatedChargersDeratingPercentage;
                    break;
                default:
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Header.OnContentPageAppeared();

            // On displays 760 pixels wide or less, the rated power labels are shrunk to 90%, so
            // the two values can fit on one row; the shrink is applied on the first appearance
            // only.
            if (DeviceDisplay.MainDisplayInfo.Width <= 760 && !_ratedPowerLabelsShrunk)
            {
                _ratedPowerLabelsShrunk = true;
                foreach (var child in RatedPowerContainer.Children)
                {
                    if (child is Microsoft.Maui.Controls.Label label)
                    {
                        label.FontSize = label.FontSize * 0.90;
                    }
                }
            }
        }

        /// <summary>
        /// Central recalculation for a new operating temperature: it updates the temperature label,
        /// snaps the slider, then recomputes derated power or derated current depending on the item
        /// type and device.
        /// </summary>
        void OperatingTemperatureSliderValueChanged(double value)
        {
            // Rounded so the temperature is a whole number, because the calculations cast it to
            // int for the table lookup.
            value = Math.Round(value);

            if (value == OperatingTemperatureSlider.Minimum)
            {
                OperatingTemperatureValue.Text = "0" + "-" + OperatingTemperatureSlider.Minimum.ToString();
            }
            else
            {
                OperatingTemperatureValue.Text = value.ToString();
            }

            // For inverters at the top of the range, the label reads as an open bound; with a
            // maximum of 70 it shows ">65".
            if (_selectedItem.Type == TemperatureDeratingMenuItemType.ChargerInverter
                && SelectedDevice.Value == DeviceType.Inverter 
                && value == OperatingTemperatureSlider.Maximum)
            {
                OperatingTemperatureValue.Text = ">" + (OperatingTemperatureSlider.Maximum - 5).ToString();
            }
            else if (_selectedItem.Type == TemperatureDeratingMenuItemType.DedicatedInverters
                && value == OperatingTemperatureSlider.Maximum)
            {
                OperatingTemperatureValue.Text = ">" + (OperatingTemperatureSlider.Maximum - 5).ToString();
            }

            // Writes the rounded value back so the slider snaps to it.
            OperatingTemperatureSlider.Value = value;
            SemanticScreenReader.Default.Announce($"{OperatingTemperatureValue.Text} °C has been set for operating temperature");

            if (_selectedItem.Type == TemperatureDeratingMenuItemType.ChargerInverter
                && SelectedDevice.Value == DeviceType.Inverter)
            {
                // Derates the rated VA parsed from its label, then takes 80% as watts; the label
                // must hold an integer string.
                var deratedRange = CalculateDeratedValue((int)value, int.Parse(RatedPowerValueVA.Text), _currentDictionary);
                double wValue = Math.Round(deratedRange * 0.8);

                var valuesWhenChangingOperatingTemperature = CalculateDeratedValuesRange((int)value, RatedPowerSlider.ValueRange, _currentDictionary);
                var wAvailableWattValues = valuesWhenChangingOperatingTemperature["W"];
                int index = 0;
                // Finds the position of the derated watts in the list of derated watt values at
                // this temperature. If there is no exact match, index stays 0, so the slider goes
                // to its start while the label still shows the computed watts.
                for (int i = 0; i <= wAvailableWattValues.Count - 1; i++)
                {
                    if (wValue == wAvailableWattValues[i])
                    {
                        index = i;
                        break;
                    }
                }
                DeratedPowerSlider.Value = index;
                DeratedPowerValue.Text = wValue.ToString();
            }

            if (_selectedItem.Type == TemperatureDeratingMenuItemType.DedicatedInverters)
            {
                var deratedRange = CalculateDeratedValue((int)value, int.Parse(RatedPowerValueVA.Text), _currentDictionary);
                double wValue = Math.Round(deratedRange * 0.8);

                var valuesWhenChangingOperatingTemperature = CalculateDeratedValuesRange((int)value, RatedPowerSlider.ValueRange, _currentDictionary);
                var wAvailableWattValues = valuesWhenChangingOperatingTemperature["W"];
                int index = 0;
                for (int i = 0; i <= wAvailableWattValues.Count - 1; i++)
                {
                    if (wValue == wAvailableWattValues[i])
                    {
                        index = i;
                        break;
                    }
                }
                DeratedPowerSlider.Value = index;
                DeratedPowerValue.Text = wValue.ToString();
            }


            // Charger path: derates the rated current slider's value, not its label, and moves the
            // derated current slider and label to match.
            if ((_selectedItem.Type == TemperatureDeratingMenuItemType.ChargerInverter
                && SelectedDevice.Value == DeviceType.Charger)
                || _selectedItem.Type == TemperatureDeratingMenuItemType.ShoreCurrentChargers)
            {
                var deratedRange = CalculateDeratedValue((int)value, RatedCurrentSlider.Value, _currentDictionary);
                DeratedCurrentSlider.Value = deratedRange;
                DeratedCurrentValue.Text = deratedRange.ToString();
            }
            
        }

        /// <summary>
        /// Receives a rated power value from the range, not an index. It updates the VA and W
        /// labels, then moves the derated power slider to the matching derated entry and runs its
        /// handler.
        /// </summary>
        void BarSliderRatedPowerSliderValueChanged(double value)
        {
            RatedPowerValueVA.Text = value.ToString();

            // On iOS only, the slider position is set explicitly to the index of the chosen value
            // in ValueRange, or -1 if the value is absent.
            if(Microsoft.Maui.Controls.Device.RuntimePlatform == "iOS")
            {
                var index = -1;
                for (int i = 0; i < RatedPowerSlider.ValueRange.Count; i++)
                {
                    if (value == RatedPowerSlider.ValueRange[i])
                    {
                        index = i;
                        break;
                    }
                }
                RatedPowerSlider.Value = index;
            }

            // Example: 1250 VA gives Math.Round(1000) = 1000 W.
            var wValue = Math.Round(value * 0.8);
            RatedPowerValueW.Text = wValue.ToString();

            var temp = (int)Math.Round(OperatingTemperatureSlider.Value);
            // Here the derating is applied to the watt value, and the result is matched against
            // the derated watt list at the current temperature.
            double tempW = CalculateDeratedValue(temp, wValue, _currentDictionary);

            var valuesWhenChangingOperatingTemperature = CalculateDeratedValuesRange(temp, RatedPowerSlider.ValueRange, _currentDictionary);
            var wAvailableWattValues = valuesWhenChangingOperatingTemperature["W"];
            int deratedIndex = -1;
            for (int i = 0; i <= wAvailableWattValues.Count - 1; i++)
            {
                if (tempW == wAvailableWattValues[i])
                {
                    deratedIndex = i;
                    break;
                }
            }
            // deratedIndex stays -1 when the derated watt value is not among the available values;
            // the derated handler ignores negative values, so the derated display is then left
            // unchanged.
            DeratedPowerSlider.Value = deratedIndex;
            DeratedPowerSlider.SlideEvent?.Invoke(deratedIndex);
        }

        /// <summary>
        /// Receives an index into the derated watt list for the current temperature. It shows that
        /// entry and, below the maximum temperature, moves rated power to the same index of
        /// ValueRange. This relies on the two lists pairing index for index.
        /// </summary>
        void BarSliderDeratedPowerSliderValueChanged(double value)
        {
            value = Math.Round(value);
            var temp = (int)Math.Round(OperatingTemperatureSlider.Value);
            var valuesWhenChangingOperatingTemperature = CalculateDeratedValuesRange(temp, RatedPowerSlider.ValueRange, _currentDictionary);
            var wValues = valuesWhenChangingOperatingTemperature["W"];

            // Negative indices, such as the -1 sent by the rated handler when no match was found,
            // skip all updates and the announcement.
            if (value >= 0)
            {
                var wValue = wValues[(int)value];
                DeratedPowerSlider.Maximum = wValues.Count - 1;
                DeratedPowerSlider.Minimum = 0;
                DeratedPowerValue.Text = wValue.ToString();

                // At the maximum temperature only the derated value changes; the rated slider and
                // labels are left as they are.
                if(temp != OperatingTemperatureSlider.Maximum)
                {
                    RatedPowerValueVA.Text = RatedPowerSlider.ValueRange[(int)value].ToString();
                    RatedPowerValueW.Text = (Math.Round(RatedPowerSlider.ValueRange[(int)value]) * 0.8).ToString();

                    RatedPowerSlider.Value = value;
                }

                SemanticScreenReader.Default.Announce($"{RatedPowerValueVA.Text} volt-amperes or {RatedPowerValueW.Text} Watt has been set for rated power" +
                    $" and {DeratedPowerValue.Text} watts has been set for derated power");
            }
            
        }
        /// <summary>
        /// Rounds the rated current, derates it at the current temperature and passes the result to
        /// the derated handler. Clearing the flag first stops that handler from replacing the rated
        /// label with its back-calculated value.
        /// </summary>
        void BarSliderRatedCurrentSliderValueChanged(double value)
        {
            value = Math.Round(value);
            RatedCurrentValue.Text = value.ToString();
            var temp = (int)Math.Round(OperatingTemperatureSlider.Value);

            double deratedValue = CalculateDeratedValue(temp, value, _currentDictionary);

            _isDeratedCurrentDrag = false;
            DeratedCurrentSlider.SlideEvent?.Invoke(deratedValue);
            DeratedCurrentSlider.Value = deratedValue;
            
        }

        /// <summary>
        /// Inverse of the rated handler: it computes the rated current that would derate to this
        /// value and feeds it back to the rated slider.
        /// </summary>
        void BarSliderDeratedCurrentSliderValueChanged(double value)
        {
            value = Math.Round(value);
            DeratedCurrentValue.Text = value.ToString();
            var temp = (int)Math.Round(OperatingTemperatureSlider.Value);

            double ratedValue = CalculateRatedValue(temp, value, _currentDictionary);

            // A back-calculated rated value above the slider maximum leaves the rated slider and
            // label untouched, although the derated label has already changed.
            if(ratedValue <= RatedCurrentSlider.Maximum)
            {
                Console.WriteLine((RatedCurrentValue.Text == ratedValue.ToString()).ToString() + " " + RatedCurrentValue.Text + " " + ratedValue.ToString());
                // The rated label is replaced only when it already matches the back-calculated
                // value, or when the flag shows the call did not come from the rated handler.
                if (RatedCurrentValue.Text == ratedValue.ToString() || _isDeratedCurrentDrag == true)
                {
                    RatedCurrentValue.Text = ratedValue.ToString();
                }

                RatedCurrentSlider.Value = ratedValue;
            }
            
            SemanticScreenReader.Default.Announce($"{RatedCurrentValue.Text} amperes has been set for rated current" +
                $" and {DeratedCurrentValue.Text} amperes has been set for derated current");
            // Set after every call, so a later direct drag of the derated slider updates the rated
            // label, until the rated handler clears the flag again.
            _isDeratedCurrentDrag = true;
        }

        /// <summary>
        /// Reconfigures the page for the device chosen on the toggle: temperature range, visible
        /// sections and derating table. It then restarts the temperature at its minimum so all
        /// values are recomputed with the new table.
        /// </summary>
        private void OnSelectedDevice(DeviceType selectedDevice)
        {
            switch (selectedDevice)
            {
                case DeviceType.Charger:
                    OperatingTemperatureSlider.Maximum = 65;
                    OperatingTemperatureSlider.Minimum = 25;
                    DeratedCurrentSection.IsVisible = true;
                    RatedCurrentSection.IsVisible = true;
                    DeratedPowerSection.IsVisible = false;
                    RatedPowerSection.IsVisible = false;

                    if (_selectedItem.Type == TemperatureDeratingMenuItemType.ChargerInverter && 
                        SelectedDevice.Value == DeviceType.Charger && 
                        OperatingTemperatureSlider.Value == OperatingTemperatureSlider.Maximum)
                    {
                        OperatingTemperatureValue.Text = OperatingTemperatureSlider.Maximum.ToString();
                    }
                    _currentDictionary = ChargersDeratingPercentage;
                    break;
                case DeviceType.Inverter:
                    OperatingTemperatureSlider.Maximum = 70;
                    OperatingTemperatureSlider.Minimum = 25;
                    DeratedCurrentSection.IsVisible = false;
                    RatedCurrentSection.IsVisible = false;
                    DeratedPowerSection.IsVisible = true;
                    RatedPowerSection.IsVisible = true;

                    if (_selectedItem.Type == TemperatureDeratingMenuItemType.ChargerInverter &&
                        SelectedDevice.Value == DeviceType.Inverter &&
                        OperatingTemperatureSlider.Value == OperatingTemperatureSlider.Maximum)
                    {
                        OperatingTemperatureValue.Text = ">" + OperatingTemperatureSlider.Maximum.ToString();
                    }
                    _currentDictionary = InvertersDeratingPercentage;
                    break;
                default:
                    break;
            }

			// This method runs on every toggle change, so the handler is removed before being
			// added to keep exactly one subscription.
			OperatingTemperatureSlider.SlideEvent -= OperatingTemperatureSliderValueChanged;
			OperatingTemperatureSlider.SlideEvent += OperatingTemperatureSliderValueChanged;
			OperatingTemperatureSlider.Steps = 5;
			// Overwrites any maximum-temperature label set above, because the temperature is reset
			// to the minimum next.
			OperatingTemperatureValue.Text = "0-" + OperatingTemperatureSlider.Minimum.ToString();
            // Running the handler at the minimum recalculates the derated values for the newly
            // selected device and table.
            OperatingTemperatureSlider.SlideEvent.Invoke(OperatingTemperatureSlider.Minimum);
		}
    }
}
