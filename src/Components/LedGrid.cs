/*
 * Shows up to eight LED filters in a grid of two columns and four rows, lets the user toggle each
 * one, and can play blink patterns on the LED dots. SpawnLedFilters builds the nested LedDisplay
 * views from a map keyed by position. It also wires tap handlers that keep SelectLedPositions in
 * step and report it through onLedFilterChange, while FillFilters and Reset redraw those displays
 * from outside. StartBlinkingAnimation must run after SpawnLedFilters, because it looks up each
 * LED's dot among the built displays. It then drives a repeating animation under the "LedDefPage"
 * handle, which Clean and the finalizer abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Services.Content;
using ZennoRa.Services.Common.Models;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Converters;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Devices;
using ZennoRa.Components.Leds;

namespace ZennoRa.Components
{
	public class LedGrid : Grid
    {
        /// <summary>
        /// The delegate receives the grid's own list of selected positions, so the receiver sees
        /// later toggles until Reset or SpawnLedFilters swap in a new list.
        /// </summary>
        public delegate void OnLedFilterChange(List<int> selectLedPositions);

        /// <summary>
        /// One pass of the blink animation lasts this many milliseconds; with _animationRate at 100
        /// ms, that gives about 16 ticks per pass.
        /// </summary>
        private const int _animationLength = 1600;
        private const int _animationRate = 100;
        public static int animationId = 0;

        public OnLedFilterChange onLedFilterChange;
        /// <summary>
        /// Holds positions 0 to 7 in tap order; each tap adds or removes one entry, so the list
        /// mirrors which displays have IsSelected set.
        /// </summary>
        public List<int> SelectLedPositions = new List<int>();

        private List<LedDisplay> displays = new List<LedDisplay>();

        public static int SCREEN_XS_MAX = 2000;

        Animation animation;

        /// <summary>
        /// Maps each blink state id to its pattern string, in which '1' means lit and any other
        /// character means unlit; it is rebuilt on each StartBlinkingAnimation call.
        /// </summary>
        Dictionary<double, string> BlinkLedStates { get; } = new Dictionary<double, string>();

        public LedGrid()
		{
            // Stops any blink animation already committed on this grid under the shared handle
            // name.
            this.AbortAnimation("LedDefPage");

            // Four equal rows and two equal columns give the eight slots that SpawnLedFilters
            // fills.
            RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };

            ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };
        }

        /// <summary>
        /// Draws every display unselected first, so positions missing from selections end up
        /// unselected, and then draws each listed position selected.
        /// </summary>
        public void FillFilters(List<int> selections, Services.Common.Models.Device device, bool preview = false)
        {
            displays.ForEach((LedDisplay display) => {

                display.SpawnUnselectedLed(preview);
            });

            selections.ForEach((int selection) =>
            {
                // Find matches on Position, the slot index assigned in SpawnLedFilters.
                var display = displays.Find((LedDisplay display) => {

                    return display.Position == selection;
                });

                display.SpawnSelectedLed(preview);
                
            });
        }

        /// <summary>
        /// Rebuilds the grid from scratch by dropping old children, displays and selections; each
        /// key from 0 to 7 present in ledFilters gets a display, other keys are ignored, and a
        /// missing key leaves its slot empty.
        /// </summary>
        public void SpawnLedFilters(Dictionary <int, LedData> ledFilters, bool preview = false)
        {
            Children.Clear();
            displays = new List<LedDisplay>();
            SelectLedPositions = new List<int>();

            for(int i = 0; i < 8; i++)
            {
                // TryGetValue leaves ledData null when the key is absent, which the check below
                // uses to skip that slot.
                ledFilters.TryGetValue(i, out LedData ledData);

                if(ledData != null)
                {
                    var display = new LedDisplay(ledData);
                    display.Position = i;

                    display.GestureRecognizers.Clear();

                    var displayGesture = new TapGestureRecognizer();
                    displayGesture.Tapped += (s, e) =>
                    {
                        // IsSelected is read before it is flipped below, so the look, the
                        // announcement and the list change all follow the old state.
                        if(display.IsSelected)
                        {
                            SemanticScreenReader.Default.Announce(display.LedData.DisplayName + " filter is turned off");
                            SelectLedPositions.Remove(display.Position);
                            display.SpawnUnselectedLed(preview);
                            SemanticProperties.SetDescription(display, display.LedData.DisplayName + " filter is off");
                            SemanticProperties.SetHint(display, "Tap to activate " + display.LedData.DisplayName + " filter");
                        }
                        else
                        {
                            SemanticScreenReader.Default.Announce(display.LedData.DisplayName + " filter is turned on");
                            SelectLedPositions.Add(display.Position);
                            display.SpawnSelectedLed(preview);
                            SemanticProperties.SetDescription(display, display.LedData.DisplayName + " filter is on");
                            SemanticProperties.SetHint(display, "Tap to deactivate " + display.LedData.DisplayName + " filter");
                        }

                        display.IsSelected = !display.IsSelected;

                        // Invoked after the list and IsSelected are updated, so the receiver sees
                        // the new selection.
                        onLedFilterChange?.Invoke(SelectLedPositions);
                    };

                    // In preview mode no recognizer is attached, so the displays cannot be
                    // toggled.
                    if(!preview) { display.GestureRecognizers.Add(displayGesture); }
                    
                    Children.Add(display);
                    displays.Add(display);

                    // Positions 0 to 3 fill column 0 from top to bottom and 4 to 7 fill column 1;
                    // for example, position 5 goes to column 1, row 1.
                    Grid.SetColumn(display, i >= 4 ? 1 : 0);
                    Grid.SetRow(display, i < 4 ? i : i - 4);
                }
            }
        }

        /// <summary>
        /// Sets every display back to the non-preview unselected look and replaces
        /// SelectLedPositions with a new empty list rather than clearing the old one.
        /// </summary>
        public void Reset()
        {
            displays.ForEach((LedDisplay display) => {

                display.SpawnUnselectedLed();
                display.IsSelected = false;
            });

            SelectLedPositions = new List<int>();
        }

        public async void StartBlinkingAnimation(IAnimatable animationOwner, Leds.LedPanel ledPanel)
        {
            Console.WriteLine("Start ANIMATION " + animationId.ToString());
            this.AbortAnimation("LedDefPage");

            // Keeps only entries whose LedPanel is this same panel object.
            var ledList = ledPanel.LedAnimationDatas.Where((data) => data.LedPanel == ledPanel).ToList();
            var statesCopy =  ContentService.BlinkStates;
            
            //copy animation list, because animations are already in the queue
            List<LedAnimationData> animationsCopy = new(); 
            ledList.ForEach((data) => {

                animationsCopy.Add(new LedAnimationData(data));
                Console.WriteLine("animation sequence " + data.sequence.ToString());
            });

            animationsCopy.ForEach((data) => {

                // Binds each new entry to the dot currently shown by the display with the same LED
                // ID, so SpawnLedFilters must already have built a display for every animated LED.
                data.ledPreview = displays.Find((display) => display.LedData.ID == data.ledData.ID).ellipse;
            });

            BlinkLedStates.Clear();
            statesCopy.ForEach((state) => {

                // Dictionary.Add throws on a repeated key, so each blink state id must appear only
                // once in ContentService.BlinkStates.
                BlinkLedStates.Add(state.Id, state.Sequence);
            });

            //convert all sequences to an array
            int maxSeqLength = 0;
            for (int i = 0; i < animationsCopy.Count; i++)
            {
                var dat = animationsCopy[i];

                // Each LED's pattern comes from the blink state its data points to, and the
                // longest pattern sets the animation's end value.
                BlinkLedStates.TryGetValue(dat.state.LedBlinkStateId, out string seq);
                animationsCopy[i].sequence = seq.ToCharArray();

                if (dat.sequence.Length > maxSeqLength) { maxSeqLength = dat.sequence.Length; }

                // Clearing oldTick makes the first tick of each run paint every LED, since no
                // single character equals the empty string.
                animationsCopy[i].oldTick = "";
            }

            // The previous Animation is disposed before a new one replaces the field.
            animation?.Dispose();
            animation = new Animation(v =>
            {
                //every tick, we check the sequence for every led
                for (int j = 0; j < animationsCopy.Count; j++)
                {
                    LedAnimationData data = animationsCopy[j];

                    // Shorter patterns stop updating once v passes their length and keep their
                    // last color until the next pass; v also reaches maxSeqLength exactly at the
                    // end, which this check skips for the longest pattern.
                    if (v >= data.sequence.Length) { continue; }
                    // With 16 ticks over 1600 ms and maxSeqLength 16, v grows by about 1 per tick,
                    // so (int)v steps about one character per tick; for example, "1100" shows on,
                    // on, off, off and then holds off.
                    var tick = data.sequence[(int)v].ToString();

                    // Only a change of character repaints, so a run of equal characters sets the
                    // brush once.
                    if (data.oldTick == tick) { continue; }
                    data.oldTick = tick;

                    if (v >= 0)
                    {
                        var brush = tick == "1" ? new SolidColorBrush(data.ledData.OnColor) : new SolidColorBrush(data.ledData.OffColor);
                        data.ledPreview.Fill = brush;
                    }
                }
            }, 0, maxSeqLength);

            // Ticks every 100 ms over 1600 ms with linear easing, and the repeat callback returns
            // true, so each pass restarts at v = 0 until the handle is aborted.
            animation.Commit(this, "LedDefPage", _animationRate, _animationLength, Easing.Linear, (v, c) =>
            {                
            }, () => true);
        }

        ~LedGrid() {
            // Aborts the same handle that Clean aborts on demand.
            this.AbortAnimation("LedDefPage");
        }

        public void Clean()
        {
            
            Console.WriteLine("CLEAN UP !!!!!!!!!");
            this.AbortAnimation("LedDefPage");
        }

        /// <summary>
        /// Represents one LED slot as a dot plus its name in a horizontal row, redrawn whole by
        /// SpawnSelectedLed or SpawnUnselectedLed.
        /// </summary>
        private class LedDisplay : StackLayout
        {
            private LedData ledData;
            public LedData LedData { get => ledData; }
            public bool IsSelected = false;

            private Microsoft.Maui.Graphics.Color onColor;
            private Microsoft.Maui.Graphics.Color offColor;

            public int Position = 0;

            public Ellipse ellipse;

            public Style LabelStyle;

            public LedDisplay(LedData ledData)
            {
                LabelStyle = ContentService.GetResource<Style>("LedGridLabelStyle");

                this.ledData = ledData;
                Padding = new Thickness(8);
                Margin = new Thickness(0, 0, 0, 4);

                // "yellow" uses the Orange color resources, and any name not listed here leaves
                // both colors unset.
                switch(this.ledData.ColorName)
                {
                    case "green":
                        onColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("GreenOn");
                        offColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("GreenOff");
                        break;

                    case "red":
                        onColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("RedOn");
                        offColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("RedOff");
                        break;

                    case "yellow":
                        onColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("OrangeOn");
                        offColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("OrangeOff");
                        break;

                    case "blue":
                        onColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("BlueOn");
                        offColor = ContentService.GetResource<Microsoft.Maui.Graphics.Color>("BlueOff");
                        break;
                }

                // Starts in the off state to match IsSelected being false and the unselected look
                // drawn below.
                SemanticProperties.SetDescription(this, LedData.DisplayName + " filter is off");
                SemanticProperties.SetHint(this, "Tap to activate " + LedData.DisplayName + " filter");

                SpawnUnselectedLed();
            }

            /// <summary>
            /// Draws the selected look: a 28-unit dot filled with the on color, overlaid with a
            /// checkmark icon unless preview is set.
            /// </summary>
            public void SpawnSelectedLed(bool preview = false)
            {
                Children.Clear();

                var ellipseC = new Ellipse() {
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 28,
                    HeightRequest = 28,
                    Fill = onColor,
                    Style = ContentService.GetResource<Style>("WhiteEllipse"),
                    StrokeThickness = 1,
                    Margin = new Thickness(3)
                };

                // Both layouts set this field to the dot they show, so StartBlinkingAnimation
                // blinks the dot on screen.
                ellipse = ellipseC;

                var image = new ZennoRa.Components.Icon()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    IconWidth = 24,
                    IconHeight = 24,
                    Source = "checkmark.png"
                };

                var innerGrid = new Grid();
                innerGrid.Children.Add(ellipseC);
                
                if(!preview) { innerGrid.Children.Add(image); }

                var label = new Label()
                {
                    Style = LabelStyle,
                    Text = ledData.DisplayName,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = DeviceDisplay.MainDisplayInfo.Height < SCREEN_XS_MAX ? 12 : 14,
                    MaxLines = 1,
                    Margin = new Thickness(8, 0, 0, 0)
                };

                Orientation = StackOrientation.Horizontal;
				HorizontalOptions = LayoutOptions.FillAndExpand;
                // The inner grid is input-transparent so taps reach the LedDisplay's own
                // recognizer.
                innerGrid.InputTransparent = true;
                Children.Add(innerGrid);
                Children.Add(label);
            }

            /// <summary>
            /// Draws the unselected look: two rings of 34 and 30 units behind an 18-unit dot in the
            /// off color; in preview the rings are left out and the dot grows to 30.
            /// </summary>
            public void SpawnUnselectedLed(bool preview = false)
            {
                Children.Clear();

                var ellipseA = new Ellipse()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 34,
                    HeightRequest = 34,
                    Style = ContentService.GetResource<Style>("CheckBoxEllipse")
                };

                var ellipseB = new Ellipse()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30
                };

                ellipse = new Ellipse()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 18,
                    HeightRequest = 18,
                    Fill = offColor
                };

                var innerGrid = new Grid();

                if(!preview)
                {
                    innerGrid.Children.Add(ellipseA);
                    innerGrid.Children.Add(ellipseB);
                }
                else {
                    ellipse.WidthRequest = 30;
                    ellipse.HeightRequest = 30;
                }

                innerGrid.Children.Add(ellipse);
                innerGrid.InputTransparent = true;

                var label = new Label()
                {
                    Style = LabelStyle,
                    Text = ledData.DisplayName,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = DeviceDisplay.MainDisplayInfo.Height < SCREEN_XS_MAX ? 12 : 14,
                    MaxLines = 1,
                    Margin = new Thickness(8, 0, 0, 0)
                };

                Orientation = StackOrientation.Horizontal;
				HorizontalOptions = LayoutOptions.FillAndExpand;
                Children.Add(innerGrid);
                Children.Add(label);
            }
        }
    }
}
