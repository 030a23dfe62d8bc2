using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System.ComponentModel;
using System.Text.Json;
using System.Timers;
using Microsoft.Maui.ApplicationModel.Communication;
using ZennoRa.Services.Theme;
using Color = Microsoft.Maui.Graphics.Color;
using Image = Microsoft.Maui.Controls.Image;
using Label = Microsoft.Maui.Controls.Label;
using Layout = Microsoft.Maui.Controls.Compatibility.Layout;
using ScrolledEventArgs = Microsoft.Maui.Controls.ScrolledEventArgs;
using ScrollView = Microsoft.Maui.Controls.ScrollView;

namespace ZennoRa.Components.CustomScroller;

public partial class CustomScroller : ContentView, INotifyPropertyChanged
{
    private string CurrentIndicatorColor;

    public List<CarouselItem> Items;
    /// <summary>
    /// Sizes are ordered largest first, so index 0 is the top row and the thickest conductor.
    /// </summary>
    public List<double> conductorSizeList = new() { 120, 95, 70, 50, 35, 25, 16, 10, 6, 4, 2.5, 1.5, 1 };
    private List<double> voltageDropList = new List<double>();
    private List<double> resultingVoltageList = new List<double>();
    
    //variables relating to the label 
    private bool _usingTwoLines;
    
    //variables relating to calculating where the indicator point is 
    private double _lastScrollY;
    private System.Timers.Timer _scrollStopTimer;
    private const int ScrollStopDetectionTime = 200;

    public CustomScroller()
    {
        InitializeComponent();
        SetItemSource();

        Carousel.SizeChanged += (sender, e) => CalculateIndicatorPosition();
        ScrollerFooter.SizeChanged += (sender, e) => CalculateIndicatorPosition();
        ScrollerHeading.SizeChanged += (sender, e) => CalculateIndicatorPosition();

        VoltageDropLabel.SizeChanged += (sender, e) => OnVoltageDropLabelSizeChanged();  // this is used for the calculating the lable if it has to change or not 

        CalculateIndicatorPosition();

        // AutoReset is false, so the timer fires once, 200 ms after the last scroll event. Because
        // Elapsed runs off the UI thread, OnScrollStopped hands its work to the main thread.
        _scrollStopTimer = new System.Timers.Timer(ScrollStopDetectionTime);
        _scrollStopTimer.Elapsed += OnScrollStopped;
        _scrollStopTimer.AutoReset = false;
    }

    public async void OnContentPageAppeared()
    {
        AppTheme themeResult = await ThemeService.LoadTheme();
        // A warning or error row keeps its coloured icon; only the default icon follows the theme.
        if (CurrentIndicatorColor is "Orange" or "Red") return;

        // If no theme has been saved, the icon follows the system's requested theme.
        if (themeResult == AppTheme.Unspecified)
        {
            var appTheme = Application.Current.RequestedTheme;

            if (appTheme == AppTheme.Dark)
            {
                InfoIcon.Source = "icon_info_button_default_dark_theme.png";   
            }
            else if (appTheme == AppTheme.Light)
            {
                InfoIcon.Source = "icon_info_button_default_light_theme.png";   
            }
        }
        else if (themeResult == AppTheme.Dark)
        {
            InfoIcon.Source = "icon_info_button_default_dark_theme.png";
        }
        else if (themeResult == AppTheme.Light)
        {
            InfoIcon.Source = "icon_info_button_default_light_theme.png";
        }
    }

    private void SetItemSource()
    {
        // The row count always follows conductorSizeList, which has 13 entries. A size with no
        // matching drop or voltage gets an empty string instead of an index error.
        double[][] array = new[] { conductorSizeList.ToArray(), voltageDropList.ToArray(), resultingVoltageList.ToArray() };
        
        Items = new List<CarouselItem>();

        for (int i = 0; i < array[0].Length; i++)
        {
            Items.Add(new CarouselItem
            {
                ConductorSize = conductorSizeList.Count > i ? array[0][i].ToString() : "",
                DropPercentage = voltageDropList.Count > i ? array[1][i].ToString() : "",
                ResultingVoltage = resultingVoltageList.Count > i ? array[2][i].ToString() : ""
            });
        }

        // reset the carousel just to make sure the item is cleared for proper refreshes
        Carousel.Content = null;

        StackLayout newStackLayout = new StackLayout { Spacing = 0 };
        // FontSizeTitle1 must exist as a double resource, because the casts below unbox it
        // directly.
        Application.Current.Resources.TryGetValue("FontSizeTitle1", out var fontSizeTitle1);
        
        for (int i = 0; i < Items.Count; i++)
        {
            CarouselItem item = Items[i];
            Grid grid = new Grid
            {
                Padding = new Thickness(24, 0, 24, 0),
                ColumnSpacing = 0,
                HeightRequest = 40
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            Label label1 = new Label
            {
                Text = item.ConductorSize,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 8, 0, 8),
                FontSize = (double)fontSizeTitle1,
                VerticalTextAlignment = TextAlignment.Center
            };

            label1.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            Label label2 = new Label
            {
                Text = item.DropPercentage,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(24, 8, 0, 8),
                FontSize = (double)fontSizeTitle1,
                VerticalTextAlignment = TextAlignment.Center
            };
            
            label2.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

            //sets color for voltage drop in the 3-4.9 and if above 5 range to yellow and red, this only show in the carousel 
            double ResultingDouble;
            if (double.TryParse(item.DropPercentage, out ResultingDouble))
            {
                // The bands are inclusive at 3 and 4.9. Any value above 4.9, such as 4.95, takes
                // the critical branch.
                if (ResultingDouble >= 3 && ResultingDouble <= 4.9) 
                {
                    label2.SetDynamicResource(Label.TextColorProperty, "StateWarning");
                    grid.SetValue(SemanticProperties.HintProperty, "Current voltage drop percentage falls in warning range");

                }

                else if (ResultingDouble > 4.9)
                {
                    label2.SetDynamicResource(Label.TextColorProperty, "StateError");
                    grid.SetValue(SemanticProperties.HintProperty, "Current voltage drop percentage falls in critical range");
                }
            }
            
            
            Label label3 = new Label
            {
                Text = item.ResultingVoltage,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(24, 8, 0, 8),
                FontSize = (double)fontSizeTitle1,
                VerticalTextAlignment = TextAlignment.Center
            };
            
            label3.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        
            grid.Add(label1, 0, 0);
            grid.Add(label2, 1, 0);
            grid.Add(label3, 2, 0);

            //this sets the grids colors to alternate from foreground to forgroundAccent, uses old i value and module opperator to check wether i is odd or even
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, i % 2 ==0 ? "ForegroundAccent" : "Foreground");
            
            grid.SetValue(SemanticProperties.DescriptionProperty,
                $"Conductor size of {item.ConductorSize} square milimiters correspond to " +
                $" voltage drop of {item.DropPercentage} % and resulting voltage of {item.ResultingVoltage} volts");
            newStackLayout.Children.Add(grid);
        }
        Carousel.Content = newStackLayout;
    }

    /// <summary>
    /// Only this call rebuilds the rows. Resulting voltages set through
    /// PopulateResultingVoltageList appear only after the next rebuild, so call that method first.
    /// </summary>
    public async Task PopulateVoltageDropList(List<double> voltageDrop)
    {
        voltageDropList.Clear();
        voltageDropList.AddRange(voltageDrop);
        SetItemSource();
        await Task.CompletedTask;
    }

    /// <summary>
    /// This only stores the values. The displayed rows change on the next PopulateVoltageDropList
    /// call.
    /// </summary>
    public void PopulateResultingVoltageList(List<double> resultingVoltage)
    {
        resultingVoltageList.Clear();
        resultingVoltageList.AddRange(resultingVoltage);
    }

    public void SelectEntry(int position)
    {
        // Rows are built with HeightRequest 40, so a row index maps straight to a scroll offset.
        // For example, position 3 scrolls to Y = 120.
        int positionY = position * 40;

        try
        {
            // Scrolling and changing the indicator touch UI elements, so this work is queued onto
            // the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    await Carousel.ScrollToAsync(0, positionY, true);
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    await Carousel.ScrollToAsync(0, positionY, true);
                }
                
                // Position must be a valid index into Items, 0 to 12.
                ChangeIndicatorAndLabelColor(Items[position]);
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception during ScrollToAsync: " + ex.Message);
        }
    }
    
    // calculates the indicator position based on the size of the layouts
    private async void CalculateIndicatorPosition()
    {
        // SizeChanged can fire before layout has measured everything. Padding is only set once all
        // three parts have a real height.
        if (Carousel.Height > 0 && ScrollerFooter.Height > 0 && ScrollerHeading.Height > 0)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                // Top and bottom padding of half the viewport minus half a row (20) lets the first
                // and last rows scroll to the vertical centre, where VoltageIndicator sits. For
                // example, a 400-high Carousel gets 180 padding on each side.
                Carousel.Padding = new Thickness(0, (Carousel.Height / 2) - 20, 0, (Carousel.Height / 2) - 20);
            }
            else if (Device.RuntimePlatform == "Android")
            {
                Carousel.Padding = new Thickness(0, (Carousel.Height / 2) - 20, 0, (Carousel.Height / 2) - 20);
            }
        }
    }
    
    //this is for the solution of the labels being to large, this sets it to be able to fit 
    private void OnVoltageDropLabelSizeChanged()
    {
        if (Device.RuntimePlatform == "iOS")
        {
            var width = VoltageDropLabel.Width;

            // Check if the width is within the specified range and the label is not already using two lines
            if (width >= 116 && width <= 120 && !_usingTwoLines)
            {
                _usingTwoLines = true;
                VoltageDropLabel.Text = "Voltage Drop\n(%)";
            }
            // If the width is outside the specified range and the label is currently using two lines
            else if ((width < 116 || width > 120) && _usingTwoLines)
            {
                _usingTwoLines = false;
                VoltageDropLabel.Text = "Voltage Drop (%)";
            }
        }
    }

    // these are for calculating the current position 
    private async void Carousel_OnScrolled(object sender, ScrolledEventArgs e)
    {
        _lastScrollY = e.ScrollY;

        // Restart the timer every time scrolling is detected
        _scrollStopTimer.Stop();
        // Stopping and then starting the timer restarts the countdown, so a snap only happens once
        // scrolling has been idle for the whole interval.
        _scrollStopTimer.Start();

        if (sender is ScrollView scrollView)
        {
            if (scrollView.Content is StackLayout stackLayout)
            {
                // Children[0] is always present here, because the rows are built from the fixed
                // 13-entry size list.
                double firstChildHeight = stackLayout.Children[0].Height;
                // The content height is derived from the size count, not measured, so it relies on
                // every row having the same height as the first.
                double totalContentHeight = firstChildHeight * conductorSizeList.Count;

                // Anything up to half a row, including the negative overscroll, selects the first
                // row.
                if (_lastScrollY <= firstChildHeight / 2)
                {
                    // If the scroll position is within the first item's region, select the first item
                    var selectedItem = Items[0];
                    ChangeIndicatorAndLabelColor(selectedItem);

                }
                else if (_lastScrollY > (totalContentHeight - (firstChildHeight / 2)))
                {
                    // If the scroll position is within the region of the last item, select the last item
                    var selectedItem = Items[conductorSizeList.Count - 1];
                    ChangeIndicatorAndLabelColor(selectedItem);
                }
                else
                {
                    // Calculate the index for other cases
                    int index = (int)((_lastScrollY - (firstChildHeight / 2)) / firstChildHeight) + 1;

                    // Ensure the index is within the bounds of the Items list
                    if (index >= 0 && index < Items.Count)
                    {
                        var selectedItem = Items[index];
                        ChangeIndicatorAndLabelColor(selectedItem);
                    }
                }
            }
        }
    }

    private void OnScrollStopped(object? sender, ElapsedEventArgs e)
    {
        // The timer callback is not on the UI thread. Reading layout values and scrolling the view
        // have to happen on the main thread.
        Device.BeginInvokeOnMainThread(async () =>
        {
            if (Carousel.Content is StackLayout stackLayout)
            {
                double firstChildHeight = stackLayout.Children[0].Height;
            
                // Calculate the position of the center region based on the scroll position
                double centerRegionStart = -1;

                // Check if the scroll position is within the first child's region
                if (_lastScrollY >= 0 && _lastScrollY <= firstChildHeight / 2)
                {
                    centerRegionStart = 0;
                }
                else if (_lastScrollY > 460 && _lastScrollY <= 480)
                {
                    centerRegionStart = 480;
                }
                else
                {
                    // Iterate through the total number of items in the Carousel
                    for (int i = 1; i < conductorSizeList.Count - 1; i++)
                    {
                        // Calculate the start and end positions of the region for the current item
                        double regionStart = (i * firstChildHeight) - (firstChildHeight / 2);
                        double regionEnd = regionStart + firstChildHeight;

                        // Check if the scroll position falls within the region of the current item
                        if (_lastScrollY >= regionStart && _lastScrollY < regionEnd)
                        {
                            // Set the center region start to the middle of the current item
                            centerRegionStart = regionStart + (firstChildHeight / 2);
                            break; // Exit the loop once the region is found
                        }
                    }
                }

                // Scroll to the center region start
                if (centerRegionStart != -1)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Console.WriteLine(Carousel.ScrollX.ToString() + ";" + Carousel.ScrollY.ToString());
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        await Carousel.ScrollToAsync(0, centerRegionStart, false);
                    }
                }
            }
        });
    }

    private void ChangeIndicatorAndLabelColor(CarouselItem currentItem)
    {
     
        Application.Current.Resources.TryGetValue("ButtonDefault", out var buttonDefault);
        Application.Current.Resources.TryGetValue("StateWarning", out var stateWarning);
        Application.Current.Resources.TryGetValue("StateError", out var stateError);
            
        // A row whose drop is not supplied yet holds an empty string and leaves the indicator as
        // it is.
        if (!double.TryParse(currentItem.DropPercentage, out double dropPercentage)) return;

        // Logic for dependent color change. Warning for 3-4.9 %. Error for > 4.9 %. Default for the rest.        
        if (dropPercentage >= 3 && dropPercentage <= 4.9)
        {
            // The cached colour name skips reassigning images and colours on every scroll event
            // while the band stays the same.
            if (CurrentIndicatorColor != "Orange")
            {
                VoltageIndicator.Source = "voltage_selector_orange.png";
                InfoLabel.TextColor = (Color)stateWarning;
                InfoIcon.Source = "icon_info_button_orange.png";
                
                CurrentIndicatorColor = "Orange";
            }
        }
        else if (dropPercentage > 4.9)
        {
            if (CurrentIndicatorColor != "Red")
            {
                VoltageIndicator.Source = "voltage_selector_red.png";
                InfoLabel.TextColor = (Color)stateError;
                InfoIcon.Source = "icon_info_button_red.png";
                CurrentIndicatorColor = "Red";
            }
        }
        else
        {
            if (CurrentIndicatorColor != "Default")
            {
                VoltageIndicator.Source = "voltage_selector_blue.png";
                InfoLabel.TextColor = (Color)buttonDefault;
                CurrentIndicatorColor = "Default";
                // Sets the default icon of the current theme.
                OnContentPageAppeared();
            }
        }
    }
    
    public class CarouselItem
    {
        public string ConductorSize { get; set; }
        public string DropPercentage { get; set; }
        public string ResultingVoltage { get; set; }
    }
}
