/*
 * Hosts a single-choice list of Toggle items built from ToggleOptions. Each change to that
 * property runs OnToggleOptionsChanged, which rebuilds the items into MainList, and a tap selects
 * exactly one item, reports its title through onSelect and announces it to screen readers.
 */
namespace ZennoRa.Components;

public partial class Toggles : ContentView
{
	public delegate void OnSelect(string value);
	public OnSelect onSelect;

	public static readonly BindableProperty ToggleOptionsProperty =
		BindableProperty.Create(nameof(ToggleOptions), typeof(List<string>), typeof(Toggles), new List<string>(), propertyChanged: OnToggleOptionsChanged);

	public List<string> ToggleOptions
	{
		get => (List<string>)GetValue(ToggleOptionsProperty);
		set => SetValue(ToggleOptionsProperty, value);
	}

	private List<Toggle> _toggles = [];

	public Toggles() => InitializeComponent();

	/// <summary>
	/// Selects by title without raising onSelect or announcing, and every toggle whose title equals
	/// item ends up selected.
	/// </summary>
	public void Select(string item)
	{
		_toggles.ForEach(toggle =>
		{
			var isSelected = toggle.Title == item;
			toggle.IsSelected = isSelected;
			toggle.SetState(isSelected);
		});
	}

	private void InitializeToggles()
	{
		// Clears both lists so old toggles neither stay visible nor receive Select calls.
		MainList.Children.Clear();
		_toggles.Clear();

		ToggleOptions.ForEach(title =>
		{
			var toggle = new Toggle(title);

			toggle.onSelect += () =>
			{
				_toggles.ForEach(tgl =>
				{
					tgl.IsSelected = false;
					tgl.SetState(false);
				});

				// Every toggle was just cleared, so this always selects the tapped one, and
				// tapping an already selected item keeps it selected.
				toggle.IsSelected = !toggle.IsSelected;
				toggle.SetState(toggle.IsSelected);

				onSelect?.Invoke(toggle.Title);

				var announcementText = "Theme is changed to " + toggle.Title + ".";
				SemanticScreenReader.Announce(announcementText);
			};
			_toggles.Add(toggle);
			MainList.Children.Add(toggle);
		});
	}

	private static void OnToggleOptionsChanged(BindableObject bindable, object oldValue, object newValue)
	{
		(bindable as Toggles).InitializeToggles();
	}
}
