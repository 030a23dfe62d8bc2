/*
 * Shows the LED definitions of one device as a full filterable list and a "Recent" list of at most
 * three definitions, whose IDs are kept per device in Preferences as JSON. The constructor copies
 * the device fields and loads the saved recent IDs. On first appearance, LoadDeviceData fills
 * blink states, definitions, filters and the list, either right away or once ContentService
 * finishes preloading. Selecting a line moves its ID to the front of the recents, saves it and
 * rebuilds the recent panels, which start one repeating animation over their blink sequences.
 * OnDisappearing stops animations, and later appearances only rebuild the recent list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Behaviors;
using Json;
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Components.Leds;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Content;
using ZennoRa.Services.Database;
using ZennoRa.Services.Theme;

namespace ZennoRa.Pages;

public partial class DeviceLeds : ContentPage
{
    /// <summary>
    /// The device ID is appended to form the Preferences key, so device 7 uses
    /// "RecentDefinitionStorage7". The same string is also the key inside the stored JSON object.
    /// </summary>
    private const string RecentDefinitionKey = "RecentDefinitionStorage";

    /// <summary>
    /// Recently viewed list of Definitions on this device
    /// </summary>
    private List<double> RecentDefinitions = [];

    /// <summary>
    /// One cycle of the RecentBlinking animation lasts 1600 ms with a callback about every 100 ms,
    /// so there are about 16 samples per cycle, spread across the longest blink sequence.
    /// </summary>
    private const int _animationLength = 1600;
    private const int _animationRate = 100;
    private const int _loadingDelay = 2000;

    private readonly int _deviceId;

    private readonly string _deviceName;
    private readonly string _deviceSubTitle;

    private string _mainImageSource;
    public string DeviceName => _deviceName;
    public string DeviceSubTitle => _deviceSubTitle;
    public string MainImageSource => _mainImageSource;

    private List<LedData> _leds;
    private Device _device;
    private int[] _ledIdSequence;

    private int _maxLedCount;
    private Definition _maxLengthDefinition;

    private LedPanel _currentFrame;

    /// <summary>
    /// Maps a blink state ID to its sequence string, where a '1' character means the LED is on. It
    /// is filled from ContentService in LoadDeviceData and refilled from the database in
    /// StartBlinking.
    /// </summary>
    private Dictionary<double, string> BlinkLedStates { get; } = new();

    /// <summary>
    /// List of all Definitions on this device
    /// </summary>
    private ObservableCollection<Definition> Definitions { get; } = [];

    /// <summary>
    /// Contains all the panels used to display LED Lines
    /// </summary>
    private Dictionary<Definition, LedPanel> _ledLineFrames;

    /// <summary>
    /// Contains all the Led images
    /// </summary>
    private List<Image> _ledImages;

    private Dictionary<int, Label> _anchors;

    /// <summary>
    /// UpdateRecentList assigns a new empty list here before it builds the recent panels. The same
    /// instance is passed to each LedPanel and then to StartBlinking.
    /// </summary>
    private List<LedAnimationData> _ledAnimationDatas;

    private bool _isRecentOpened = false;
    private bool _isAllLedsOpened = false;

    private int _selectedFiltersCount;

    public DeviceLeds(Device device)
    {
        NavigationPage.SetHasNavigationBar(this, false);

        _device = device;

        // _deviceId must be set before LoadRecentDefinitionsList runs, because the Preferences key
        // is built from it.
        _deviceId = device.Id;
        _deviceName = device.Name;
        _deviceSubTitle = device.SubTitle;

        // The binding context is set before InitializeComponent, so the XAML bindings to
        // DeviceName, DeviceSubTitle and MainImageSource resolve against this page.
        BindingContext = this;

        _ledAnimationDatas = [];

        LoadRecentDefinitionsList();

        InitializeComponent();
        // Called after InitializeComponent because it sets the named chevron images.
        SetChevronSourceAsync();
    }

    protected override void OnDisappearing()
    {
        this.AbortAnimation("BlinkPreviewSequence");
        // The recent list starts blinking again when the page reappears and rebuilds it.
        this.AbortAnimation("RecentBlinking");
        // OnAppearing subscribes again while content is still not preloaded.
        ContentService.onContentPreloaded -= LoadDeviceData;

        // Aborts the BlinkSequence_ handles for indexes 0 to _maxLedCount - 1, where the count
        // comes from the device LED structure in OnAppearing.
        for (var i = 0; i < _maxLedCount; i++)
        {
            this.AbortAnimation("BlinkSequence_" + i);
        }

        base.OnDisappearing();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Header.OnContentPageAppeared();

        // Data is already loaded, for example when returning from a LedDefinition page. Rebuilding
        // the recent list restarts the blinking that OnDisappearing aborted.
        if ((BlinkLedStates != null && BlinkLedStates.Count > 0) || (Definitions != null && Definitions.Count > 0))
        {
            UpdateRecentList();
            return;
        }

        DeviceImage.EncodedImage = _device.DeviceImage;

        _maxLedCount = _device.GetLedStructure().Count;

        _ledLineFrames = [];

        // When content is not yet preloaded, LoadDeviceData runs later through the event. The
        // lines below still run at once and count whatever Definitions holds at that moment.
        if (ContentService.isPreloaded)
        {
            LoadDeviceData();
        }
        else
        {
            ContentService.onContentPreloaded += LoadDeviceData;
        }

        EmptyFrame.IsVisible = false;
        LedsAllLabel.Text = "LED Definitions - All (" + Definitions.Count + ")";
        UpdateRecentList();
    }

    private void LoadDeviceData()
    {
        Console.WriteLine("LoadDeviceData");
        _leds = ContentService.Leds;
       
        var blinkStates =  ContentService.BlinkStates;

        BlinkLedStates.Clear();
        blinkStates.ForEach(state => BlinkLedStates.Add(state.Id, state.Sequence));

        var definitions = ContentService.Definitions;

        Definitions.Clear();
        foreach (var definition in definitions.Where(code => code.DeviceId == _deviceId))
        {
            Definitions.Add(definition);
        }

        // Maps each LED position in the device structure to its LedData. List.Find gives null when
        // no LED has that ID, and Dictionary.Add throws on a repeated position.
        var ledPositionDictionary = new Dictionary<int, LedData>();
        
        foreach (var structure in _device.GetLedStructure())
        {
            var led = _leds.Find(data => data.ID == structure.LedId);
            ledPositionDictionary.Add(structure.LedPosition, led);
        }

        // Reset is shown only for three or more positions. It stays disabled until OnFilterChanged
        // sees a selected position.
        ResetButton.IsVisible = ledPositionDictionary.Count >= 3;
        ResetButton.IsEnabled = false;

        LedChooser.SpawnLedFilters(ledPositionDictionary, false);

        LedList.Device = _device;
        LedList.ContainerHeight = (int)LedListScroll.Height;
        LedList.PopulateList(Definitions.ToList(), _leds);

        // Both subscriptions use +=, so they assume LoadDeviceData runs once per page. The
        // OnAppearing early return keeps it from running again.
        LedListScroll.Scrolled += LedList.OnScroll;

        LedChooser.onLedFilterChange += OnFilterChanged;
        LedList.onLedSelect += AddToRecents;
    }

    public void OnFilterChanged(List<int> selectLedPositions)
    {
        // FilterLeds returns the number of definitions left visible. That number drives the label,
        // the empty frame and the padding.
        var count = LedList.FilterLeds(selectLedPositions);

        LedsAllLabel.Text = "LED Definitions - All (" + count + ")";
        ResetButton.IsEnabled = selectLedPositions.Count > 0;

        EmptyFrame.IsVisible = count == 0;

        LedList.Padding = count == 0
            ? new Thickness(0)
            : new Thickness(16, 0, 16, 5);
    }

    private async Task<bool> UpdateRecentList()
    {
        // Definitions follow the order of RecentDefinitions, so the most recently viewed comes
        // first.
        var definitions = Definitions.Where(definition => RecentDefinitions.Contains(definition.Id))
            .OrderBy(definition => RecentDefinitions.IndexOf(definition.Id));
        // Example: if RecentDefinitions is [12, 5, 9], the lines are built for 12, 5 and then 9.
        // An ID with no matching definition on this device is dropped.
        List<Definition> recentDefinitions = definitions.ToList();

        RecentLedList.Children.Clear();

        _ledAnimationDatas = [];

        foreach (var recentDefinition in recentDefinitions)
        {
            var ledPanel = InitializeLedListLine(recentDefinition);
            RecentLedList.Children.Add(ledPanel);
        }

        if (recentDefinitions.Count > 0)
        {
            RecentLabel.Text = "LED Definitions - Recent (" + recentDefinitions.Count + ")";
            // The recent list is visible only when no filter is selected and the section is open.
            // The result is true when at least one recent line exists.
            RecentLedList.IsVisible = _selectedFiltersCount == 0 && _isRecentOpened;
            RecentCollapse.IsVisible = _selectedFiltersCount == 0;
            StartBlinking(_ledAnimationDatas);
            return true;
        }
        RecentLedList.IsVisible = false;
        RecentCollapse.IsVisible = false;
        return false;
    }

    private async void StartBlinking(List<LedAnimationData> animationDatas)
    {
        // Only one RecentBlinking animation runs at a time, so the previous one is stopped before
        // a new one is built.
        this.AbortAnimation("RecentBlinking");

        var blinkStates = await AppDatabase.Instance.BlinkLedStates.ToListAsync();

        BlinkLedStates.Clear();
        blinkStates.ForEach(state => BlinkLedStates.Add(state.Id, state.Sequence));

        var largestSequence = 0;
        // The copy holds the same LedAnimationData objects, so the sequence and preview set
        // through it are what the animation callback reads from animationDatas.
        var animationsCopy = new List<LedAnimationData>(animationDatas);

        for (int i = 0; i < animationDatas.Count; i++)
        {
            var animationData = animationsCopy[i];

            BlinkLedStates.TryGetValue(animationData.state.LedBlinkStateId, out var blinkSequence);

            animationsCopy[i].sequence = blinkSequence.ToCharArray();

            if (animationData.sequence.Length > largestSequence)
            {
                largestSequence = animationData.sequence.Length;
            }

            // "x" never equals a '0' or '1' tick, so the first sample always paints each LED.
            animationsCopy[i].oldTick = "x";
            animationsCopy[i].ledPreview = animationsCopy[i].LedPanel.LocalAnimations
                .Find(data => data.ledData.ID == animationsCopy[i].ledData.ID).ledPreview;
        }

        // v runs from 0 to the longest sequence length. Example: with sequences of 8 and 4
        // characters, at v = 5.3 the first LED shows character 5. The second is skipped and keeps
        // its last color. A preview is repainted only when its character changes.
        var animation = new Animation(v =>
        {
            for (var j = 0; j < animationDatas.Count; j++)
            {
                var ledAnimation = animationDatas[j];

                if (v >= ledAnimation.sequence.Length) continue;

                var newTick = ledAnimation.sequence[(int)v].ToString();

                if (ledAnimation.oldTick == newTick) continue;

                ledAnimation.oldTick = newTick;

                if (v < 0) continue;
                var color = ledAnimation.sequence[(int)v].ToString() == "1"
                    ? new SolidColorBrush(ledAnimation.ledData.OnColor)
                    : new SolidColorBrush(ledAnimation.ledData.OffColor);
                ledAnimation.ledPreview.Fill = color;
            }
        }, 0, largestSequence);

        // The animation repeats until it is aborted by name here or in OnDisappearing.
        animation.Commit(this, "RecentBlinking",
            length: _animationLength, repeat: () => true, rate: _animationRate);
    }

    /// <summary>
    /// Moves the selected ID to the front and keeps at most three IDs. Example: [4, 7, 9] plus 2
    /// becomes [2, 4, 7], and selecting 7 then gives [7, 2, 4]. If the ID was already first,
    /// nothing changes, so the rebuild and save are skipped.
    /// </summary>
    private void AddToRecents(LedPanel panel)
    {
        var ID = panel.Definition.Id;

        var isAlreadyInRecent = RecentDefinitions.Any(id => id == ID);
        var isLast = false;

        if (isAlreadyInRecent)
        {
            var oldID = RecentDefinitions.FindIndex(id => id == ID);
            RecentDefinitions.RemoveAt(oldID);
            RecentDefinitions.Insert(0, ID);

            isLast = oldID == 0;
        }
        else
        {
            RecentDefinitions.Insert(0, ID);

            if (RecentDefinitions.Count > 3)
            {
                RecentDefinitions.RemoveAt(RecentDefinitions.Count - 1);
            }
        }

        if (isLast)
        {
            return;
        }

        UpdateRecentList();
        SaveRecentDefinitionsList();
    }

    /// <summary>
    /// Initialize each Led line, panel, images, listeners.
    /// </summary>
    /// <param name="definition">Definition tied to line</param>
    private LedPanel InitializeLedListLine(Definition definition)
    {
        // The panel replaces any earlier entry for this definition in _ledLineFrames, so later
        // selection finds the newest panel.
        var ledPanel = new LedPanel(definition, _device, _leds, _ledAnimationDatas, false);
        _ledLineFrames[definition] = ledPanel;

        ledPanel.onArrowClick += async () =>
        {
            Navigation.PushAsync(new LedDefinition(_device, definition, ledPanel), false);
            LedStatesCell_OnClicked(definition);
        };

        ledPanel.onPanelClick += async () =>
        {
            Navigation.PushAsync(new LedDefinition(_device, definition, ledPanel), false);
            LedStatesCell_OnClicked(definition);
        };
        return ledPanel;
    }

    private void LedStatesCell_OnClicked(Definition ledCode)
    {
        // Only one panel stays selected, because the previous one is unselected before the new one
        // is marked.
        _currentFrame?.UnSelect();

        if (_ledLineFrames.TryGetValue(ledCode, out var cell))
        {
            cell.Select();
            _currentFrame = cell;
        }
    }

    private void Button_OnClicked(object sender, EventArgs e)
    {
        if (LedChooser == null)
        {
            return;
        }

        // Clears the chooser and calls OnFilterChanged with no positions. That shows the full
        // count, disables Reset and hides the empty frame.
        LedChooser.Reset();
        LedList.FilterLeds(new List<int>());
        OnFilterChanged(new List<int>());
    }

    private void SaveRecentDefinitionsList()
    {
        // Written as a JSON object with one entry, keyed by the same string as the Preferences
        // key, holding the ID list. LoadRecentDefinitionsList reads that entry back.
        var items = new Dictionary<string, object> {
        { RecentDefinitionKey + _deviceId, RecentDefinitions }
        };

        var jsonString = JsonParser.ToJson(items);

        Preferences.Set(RecentDefinitionKey + _deviceId, jsonString);
    }

    private void LoadRecentDefinitionsList()
    {
        try
        {
            var containsKey = Preferences.ContainsKey(RecentDefinitionKey + _deviceId);
            if (containsKey)
            {
                var jsonString = Preferences.Get(RecentDefinitionKey + _deviceId, string.Empty);
                IDictionary<string, object> items = JsonParser.FromJson(jsonString);

                if (items == null)
                {
                    return;
                }
                items.TryGetValue(RecentDefinitionKey + _deviceId, out var result);
                // Loaded numbers must unbox as double. Any exception is swallowed, and
                // RecentDefinitions keeps its previous value, which is an empty list when called
                // from the constructor.
                RecentDefinitions = (result as List<object>).Cast<double>().ToList();
            }
            else
            {
                RecentDefinitions = new List<double>();
            }
        }
        catch (Exception)
        {
        }
    }

    private async void OnRecentCollapseButtonTapped(object sender, EventArgs e)
    {
        RecentLedsCollapsableState();
    }

    private async void OnLedsCollapseButtonTapped(object sender, EventArgs e)
    {
        // The chevron turns to 0 when the list is about to hide and to 180 when it is about to
        // show.
        if (LedList.IsVisible)
        {
            AllLedsCollapseButtonChevron.RotateXTo(0, 300);
        }
        else
        {
            AllLedsCollapseButtonChevron.RotateXTo(180, 300);
        }

        LedList.IsVisible = !LedList.IsVisible;
    }

    private async void RecentLedsCollapsableState()
    {
        if (_isRecentOpened)
        {
            RecentLedsCollapseButtonChevron.RotateXTo(0, 300);
        }
        else
        {
            RecentLedsCollapseButtonChevron.RotateXTo(180, 300);
            // The recent list is rebuilt only when opening. It is awaited so the panels exist
            // before visibility is set.
            await UpdateRecentList();
        }

        _isRecentOpened = !_isRecentOpened;

        // UpdateRecentList ran while _isRecentOpened was still false and hid the list, so
        // visibility is set again here after the flag flips.
        RecentLedList.IsVisible = _isRecentOpened;
    }

    private async void SetChevronSourceAsync()
    {
        var theme = await ThemeService.LoadTheme();

        // A saved theme takes precedence. Unspecified falls back to the system's requested theme,
        // and any other system value leaves the chevron sources unchanged.
        if (theme == AppTheme.Unspecified)
        {
            var appTheme = Application.Current.RequestedTheme;

            if (appTheme == AppTheme.Dark)
            {
                RecentLedsCollapseButtonChevron.Source = "chevron_down_grey_dark_theme.png";
                AllLedsCollapseButtonChevron.Source = "chevron_down_grey_dark_theme.png";
            }
            else if (appTheme == AppTheme.Light)
            {
                RecentLedsCollapseButtonChevron.Source = "chevron_down_grey_light_theme.png";
                AllLedsCollapseButtonChevron.Source = "chevron_down_grey_light_theme.png";
            }
        }
        else if (theme == AppTheme.Dark)
        {
            RecentLedsCollapseButtonChevron.Source = "chevron_down_grey_dark_theme.png";
            AllLedsCollapseButtonChevron.Source = "chevron_down_grey_dark_theme.png";
        }
        else if (theme == AppTheme.Light)
        {
            RecentLedsCollapseButtonChevron.Source = "chevron_down_grey_light_theme.png";
            AllLedsCollapseButtonChevron.Source = "chevron_down_grey_light_theme.png";
        }

        if (!RecentLedList.IsVisible)
        {
            // A zero duration sets the starting rotation at once, without an animation.
            RecentLedsCollapseButtonChevron.RotateXTo(180, 0);
        }
        AllLedsCollapseButtonChevron.RotateXTo(180, 0);
    }
}
