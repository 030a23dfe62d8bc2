/*
 * Builds a single-column grid of LED panels, one 100-unit row per definition, and drives a shared
 * blink preview across them. PopulateList resets the panel map and the animation list, then starts
 * LazyLoadPanels, which adds panels in small batches and calls StartBlinking once the loop
 * completes. StartBlinking loads blink sequences from the database and commits one repeating
 * animation that recolours each preview on every tick. FilterLeds and ShowPanel hide rows by
 * collapsing their height, and OnScroll flags which panels lie inside the viewport given
 * ContainerHeight.
 */
using CommunityToolkit.Maui.Views;
using System.Globalization;
using PelleDex.Modules.LedCodes.Models;
using ZennoRa.Pages;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Database;

namespace ZennoRa.Components.Leds;

public partial class LedList : Grid
{
	/// <summary>
	/// One full blink cycle lasts 1600 ms, and the animation value runs from 0 to the longest
	/// sequence length over this span.
	/// </summary>
	private const int _animationLength = 1600;
	/// <summary>
	/// Milliseconds between animation callbacks, so one cycle gets about 16 steps.
	/// </summary>
	private const int _animationRate = 100;
	private const int _loadingDelay = 2000;

	public delegate void OnLedSelect(LedPanel ledPanel);
	public OnLedSelect onLedSelect;

	public Device Device { get; set; }
	public int ContainerHeight { get; set; }

	/// <summary>
	/// Returns the same list that every LedPanel receives in its constructor, not a copy.
	/// </summary>
	public List<LedAnimationData> LedAnimationData => _ledAnimationDatas;

	private List<LedData> _leds;
	private List<Definition> _definitions;
	private List<LedAnimationData> _ledAnimationDatas;

	/// <summary>
	/// Keyed by definition; FilterLeds and OnScroll walk this map, so they only see panels the
	/// current load has already added.
	/// </summary>
	private Dictionary<Definition, LedPanel> _ledPanels;
	/// <summary>
	/// Maps a blink state Id to its sequence string and is refilled from the database on each
	/// StartBlinking call.
	/// </summary>
	private Dictionary<double, string> BlinkLedStates { get; }

	public LedList()
	{
		BlinkLedStates = new Dictionary<double, string>();

		ColumnDefinitions = new ColumnDefinitionCollection
		{
			new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
		};
	}

	public void PopulateList(List<Definition> definitions, List<LedData> leds)
	{
		_leds = leds;
		_definitions = definitions;
		_ledPanels = [];
		_ledAnimationDatas = [];

		var animationList = new List<LazyView>();

		Children.Clear();
		LazyLoadPanels(animationList);
	}

	public async Task LazyLoadPanels(List<LazyView> lazyPanels)
	{
		// Rows are rebuilt from scratch so each row index matches the panel's position in
		// _definitions.
		RowDefinitions = [];
		var count = 0;
		// PopulateList gives every population a new map, so a load that finds another map after a
		// pause stops there.
		var ledPanels = _ledPanels;
		for (var i = 0; i < _definitions.Count; ++i)
		{
			var rowDef = new RowDefinition(100);
			RowDefinitions.Add(rowDef);

			var ledPanel = InitializeLedListLine(_definitions[i]);
			Add(ledPanel);
			Grid.SetRow(ledPanel, count);
			// The panel keeps its row so that ShowPanel can later collapse that row's height.
			ledPanel.RowDefinition = rowDef;
			_ledPanels.Add(_definitions[i], ledPanel);
			++count;
			// Add a delay after every 3 panels
			if (count % 3 == 0)
			{
				// Yields to the UI after every third panel, so with 7 definitions it pauses after
				// panels 3 and 6 and the first rows render before the rest load.
				await Task.Delay(50);
				if (ledPanels != _ledPanels) return;
			}
		}

		// Reached only when the loop finishes without being superseded, so blinking starts over
		// the complete animation list.
		StartBlinking(_ledAnimationDatas);
	}

	private LedPanel InitializeLedListLine(Definition definition, bool ignoreAnimationCycle = true)
	{
		// The panel gets the shared animation list and LED data, and StartBlinking later reads its
		// entries from that list.
		var ledPanel = new LedPanel(definition, Device, _leds, _ledAnimationDatas, false);

		// Arrow taps and panel taps do the same thing: push the LedDefinition page for this
		// definition, then notify onLedSelect.
		ledPanel.onArrowClick += async () =>
		{
			Navigation.PushAsync(new LedDefinition(Device, definition, ledPanel), false);
			onLedSelect?.Invoke(ledPanel);
		};
		ledPanel.onPanelClick += async () =>
		{
			Navigation.PushAsync(new LedDefinition(Device, definition, ledPanel), false);
			onLedSelect?.Invoke(ledPanel);
		};

		ledPanel.Margin = new Thickness(0, 2);
		return ledPanel;
	}

	private async void StartBlinking(List<LedAnimationData> animationDatas)
	{
		// Stops any earlier cycle under the same name, so a repopulated list does not run two
		// animations over the same previews.
		this.AbortAnimation("BlinkPreviewSequence");

		var states = await AppDatabase.Instance.BlinkLedStates.ToListAsync();
		BlinkLedStates.Clear();
		states.ForEach(state => BlinkLedStates.Add(state.Id, state.Sequence));

		var maxLength = 0;
		// The elements are reference objects (their fields are assigned through the list indexer),
		// so edits made through the copy change the entries animationDatas holds.
		var animationsCopy = new List<LedAnimationData>(animationDatas);

		for (int i = 0; i < animationDatas.Count; ++i)
		{
			var animationData = animationsCopy[i];

			BlinkLedStates.TryGetValue(animationData.state.LedBlinkStateId, out var state);
			// The state's blink id selects the sequence string, stored as chars where '1' means on
			// and any other char means off.
			animationsCopy[i].sequence = state.ToCharArray();

			if (animationData.sequence.Length > maxLength)
			{
				maxLength = animationData.sequence.Length;
			}

			// Seeds the last tick with a value that no '0' or '1' tick equals, so the first frame
			// always paints.
			animationsCopy[i].oldTick = "x";
			// Takes the preview shape from the first entry in the panel's own animation list that
			// has the same LED ID.
			animationsCopy[i].ledPreview = animationsCopy[i].LedPanel.LocalAnimations.Find(data => data.ledData.ID == animationsCopy[i].ledData.ID).ledPreview;
		}

		new Animation(v =>
		{
			for (var i = 0; i < animationDatas.Count; ++i)
			{
				var animationData = animationDatas[i];
				// Shorter sequences stop changing once v passes their length and keep their last
				// colour until the cycle repeats from 0.
				if (v >= animationData.sequence.Length) continue;
				// v is truncated to an index: with maxLength 16, v moves about 1 per 100 ms step,
				// so each char shows for about one step; with maxLength 8, each char spans about
				// two steps.
				var newTick = animationData.sequence[(int)v].ToString();
				// Skipping unchanged ticks avoids creating a new brush on every step.
				if (animationData.oldTick == newTick) continue;
				animationData.oldTick = newTick;
				if (v < 0) continue;
				var ledColor = animationData.sequence[(int)v].ToString(CultureInfo.InvariantCulture) == "1" ? new SolidColorBrush(animationData.ledData.OnColor) : new SolidColorBrush(animationData.ledData.OffColor);
				animationData.ledPreview.Fill = ledColor;
			}
		}, // Callback, invoked on every animation step
		0, // Start
		maxLength, // End
		null, // The easing function applied
		null // Action to be performed after Animation finishes
		).Commit(this, // Owner: The class that is providing your animation. It is usually this.
		"BlinkPreviewSequence",
		rate: _animationRate, // Time between animation steps.
		length: _animationLength, // Duration of one animation cycle.
		easing: Easing.Linear, // The easing function to be applied
		finished: (v, c) => // Action to be performed after Animation finishes
		{ },
		repeat: () => true); // Returning true repeats the animation indefinitely.
	}

	public void ShowPanel(LedPanel panel, bool show)
	{
		panel.IsVisible = show;
		// Zero height removes the gap a hidden row would leave, since the row stays in
		// RowDefinitions.
		panel.RowDefinition.Height = show ? 100 : 0;
	}

	public int FilterLeds(List<int> selectedLedPositions)
	{
		// An empty selection means no filter, so every panel is shown and the full definition
		// count is returned.
		var showAll = selectedLedPositions.Count == 0;
		var count = 0;

		if (showAll)
		{
			IsVisible = true;

			foreach (var panelPair in _ledPanels)
			{
				var panel = panelPair.Value;

				ShowPanel(panel, show: true);
			}
			count = _ledPanels.Count;

			return _definitions.Count;
		}

		var filterCount = 0;
		foreach (var panelPair in _ledPanels)
		{
			var definition = panelPair.Key;
			var panel = panelPair.Value;
			var matchCount = 0;
			// A panel must have exactly as many active positions as were selected; otherwise it is
			// hidden without counting matches.
			if (panel.activatedLedPositions.Count != selectedLedPositions.Count)
			{
				ShowPanel(panel, false);
				continue;
			}

			// Counts every equal pair: selected [1,3] against active [3,1] gives 2 and shows the
			// panel, and duplicates count per pair, so active [1,1] against [1,3] also gives 2.
			panel.activatedLedPositions.ForEach(activePos =>
			{
				selectedLedPositions.ForEach(selectedLedPos =>
				{
					if (selectedLedPos == activePos) matchCount++;
				});
			});

			if (matchCount == selectedLedPositions.Count)
			{
				count++;
			}
			ShowPanel(panel, show: matchCount == selectedLedPositions.Count);
			filterCount += matchCount == selectedLedPositions.Count ? 1 : 0;
		}
		// The whole list hides when no panel matches, and the return value is the number of panels
		// shown.
		IsVisible = filterCount != 0;
		return filterCount;
	}

	public void OnScroll(object sender, ScrolledEventArgs e)
	{
		var viewportHeight = ContainerHeight;
		var scrollViewPosition = e.ScrollY;

		foreach (var panelPair in _ledPanels)
		{
			var panel = panelPair.Value;
			var panelY = panel.Y;
			var panelHeight = panel.Height;

			// A panel is in view when its top or bottom edge lies between ScrollY and ScrollY plus
			// ContainerHeight; with ScrollY 200 and height 600 the window is 200..800, so a panel
			// at Y 150 with height 100 is in view through its bottom edge at 250.
			var topVisible = (panelY >= scrollViewPosition) && (panelY <= scrollViewPosition + viewportHeight);
			var bottomVisible = (panelY + panelHeight >= scrollViewPosition) && (panelY + panelHeight <= scrollViewPosition + viewportHeight);
			panel.IsInViewPort = topVisible || bottomVisible;
		}
	}
}
