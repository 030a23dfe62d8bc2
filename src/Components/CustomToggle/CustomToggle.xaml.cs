/*
 * Builds a segmented toggle from a dictionary: one ToggleButton per key, in the dictionary's
 * enumeration order, laid out in MainBox. A click unselects all buttons, selects the clicked one,
 * looks up its text in the dictionary and passes the mapped value to the onClick delegate.
 * PopulateToggle must run before Disable, Enable or Select, because those use the button list it
 * creates. Repopulating drops the old buttons and clears onClick, so the handler must be assigned
 * after each PopulateToggle call.
 */
using ZennoRa.Services.Theme;

namespace ZennoRa.Components.CustomToggle;

public partial class CustomToggle : ContentView
{
    public OnClick onClick;

    private Dictionary<string, object> _dictionary;

    private List<ToggleButton> _buttons;


    public CustomToggle()
    {
        InitializeComponent();
    }

    public void PopulateToggle(Dictionary<string, object> dictionary)
    {
        // A null dictionary leaves the current buttons, dictionary and handler untouched.
        if (dictionary == null)
            return;
        _dictionary = dictionary;
        onClick = null;
        MainBox.Children.Clear();
        _buttons = new List<ToggleButton>();

        foreach (var entry in _dictionary)
        {
            _buttons.Add(GenerateToggleButton(entry.Key));
        }

        // Select first button, to always have a selected one
        _buttons.FirstOrDefault()?.Select();

        // Render toggle buttons
        foreach (var entry in _buttons)
        {
            MainBox.Children.Add(entry);
        }
    }

    public void Disable()
    {
        _buttons.ForEach(button =>
        {
            button.IsEnabled = false;
        });
    }
    public void Enable()
    {
        _buttons.ForEach(button =>
        {
            button.IsEnabled = true;
        });
    }

    /// <summary>
    /// Indexes outside 0..Count-1 are ignored and keep the current selection.
    /// </summary>
    public void Select(int index)
    {
        if (index >= 0 && index < _buttons.Count)
        {
            UnselectAll();
            _buttons[index].Select();
        }
    }

    private ToggleButton GenerateToggleButton(string title)
    {
        ToggleButton toggleButton = new ToggleButton
        {
            Text = title,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        toggleButton.Clicked += OnToggleButtonClicked;

        return toggleButton;
    }

    private void UnselectAll()
    {
        _buttons.ForEach(button =>
        {
            button.Unselect();
        });
    }

    private void OnToggleButtonClicked(object sender, EventArgs e)
    {
        var button = sender as ToggleButton;
        if (button == null)
            return;

        UnselectAll();
        button.Select();
        // The button text is the lookup key; if it is not found, value stays null and null is
        // passed to the handler.
        _dictionary.TryGetValue(button.Text, out var value);
        onClick?.Invoke(value);
    }

    // delegate to call when clicked
    public delegate void OnClick(object value);
}
