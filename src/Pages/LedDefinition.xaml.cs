/*
 * Shows one LED definition for a device on a page without a navigation bar. The constructor copies
 * the device and definition text into properties and picks the LED positions to highlight, then
 * builds the XAML view and hides empty solution and subtitle labels. Each time the page appears,
 * it rebuilds the LED filter display from the shared LED content, marks the chosen positions,
 * starts blinking, fills the labels and makes the links label tappable. Disappearing cleans the
 * display.
 */
using CommunityToolkit.Maui.Views;
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Components.Leds;
using ZennoRa.Services.Common.Models;
using ZennoRa.Services.Content;
using Device = ZennoRa.Services.Common.Models.Device;

namespace ZennoRa.Pages;

public partial class LedDefinition : ContentPage
{
    /// <summary>
    /// Holds LED positions, not LED IDs. It is filled once in the constructor and reused on every
    /// appearance.
    /// </summary>
    private List<int> selectedLeds;
    public string DeviceName { get; set; }
    public string DeviceSubTitle { get; set; }
    public string Title { get; set; }
    public string Solution { get; set; }
    public string Subtitle { get; set; }
    public string DefinitionContent { get; set; }
    public string Link { get; set; }

    public Device Device;
    public LedPanel LedPanel;

    public LedDefinition(Device device, Definition definition, LedPanel ledPanel)
    {
        NavigationPage.SetHasNavigationBar (this, false);
        Device = device;
        DeviceName = device.Name;
        DeviceSubTitle = device.SubTitle;
        Title = definition.Title;
        Solution = definition.Solution;
        Subtitle = definition.Subtitle;
        DefinitionContent = definition.Content;
        Link = definition.Links;

        LedPanel = ledPanel;
        var states = definition.GetLedStates();
        var structures = device.GetLedStructure();
        selectedLeds = [];

        states.ForEach(state =>
        {
            var structure = structures.Find(match => match.LedId == state.LedId);
            // A state counts only when its LED has an entry in the device's structure and its
            // blink state ID is above 1. For example, a state for LED 4 with blink state 2, where
            // LED 4 sits at position 7, adds 7.
            if (structure != null && state.LedBlinkStateId > 1) { selectedLeds.Add(structure.LedPosition); }
        });
        // Must run before the named elements below are used, since it creates them.
        InitializeComponent();
        MainImage.EncodedImage = device.DeviceImage;
        // A null value leaves its label visible, because only an empty string hides it.
        if (Solution == "") { SolutionLabel.IsVisible = false; }
        if (Subtitle == "") { SubtitleLabel.IsVisible = false; }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Header.OnContentPageAppeared();
        var ledData = ContentService.Leds;
        // Keyed by position. Add throws if two structures share a position, and the value is null
        // when no content LED has that ID.
        var ledInstances = new Dictionary<int, LedData?>();
        foreach (LedStructure structure in Device.GetLedStructure())
        {
            var item = ledData.Find(data => data.ID == structure.LedId);
            ledInstances.Add(structure.LedPosition, item);
        }
        LedFilterDisplay.Reset();
        LedFilterDisplay.SpawnLedFilters(ledInstances, preview: true);
        LedFilterDisplay.FillFilters(selectedLeds, this.Device, preview: true);
        LedFilterDisplay.StartBlinkingAnimation(this, LedPanel);

        // Clearing first stops repeated appearances from stacking another tap handler.
        LinksLabel.GestureRecognizers.Clear();
        var tapGestureRecognizer = new TapGestureRecognizer();
        // new Uri throws if the tapped text is not a valid absolute URI.
        tapGestureRecognizer.Tapped += async (s, e) => { await Launcher.OpenAsync(new Uri(((Label)s).Text)); };
        LinksLabel.GestureRecognizers.Add(tapGestureRecognizer);

        TitleLabel.Text = Title;
        SubtitleLabel.Text = Subtitle;
        ContentLabel.Text = DefinitionContent;
        SolutionContentLabel.Text = Solution;
        DeviceLabel.Text = DeviceName;
        DeviceSubtitleLabel.Text = DeviceSubTitle;
        LinksLabel.Text = Link;
    }

    protected override void OnDisappearing()
    {
        LedFilterDisplay.Clean();
        base.OnDisappearing();
    }

}
