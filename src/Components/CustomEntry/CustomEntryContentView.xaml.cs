/*
 * A labelled input block that wraps an inner Entry and a Wrapper element built by its XAML, and
 * exposes title, units and colour settings as bindable properties. Text and TextChanged pass
 * straight through to the inner Entry. Changes to Title or Units rebuild the Entry's screen-reader
 * description, and the focus handlers repaint Wrapper's background with one of two colours.
 */
namespace ZennoRa.Components.CustomEntry;

public partial class CustomEntryContentView : ContentView
{
    /// <summary>
    /// Title and Units share OnDescriptionChanged. The callback runs only when a value actually
    /// changes, so while both stay at their empty defaults the Entry gets no description from here.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomEntryContentView), string.Empty,
            propertyChanged: OnDescriptionChanged);

    public static readonly BindableProperty UnitsProperty =
        BindableProperty.Create(nameof(Units), typeof(string), typeof(CustomEntryContentView), string.Empty,
            propertyChanged: OnDescriptionChanged);

    public static readonly BindableProperty UnitsColorProperty =
        BindableProperty.Create(nameof(UnitsColor), typeof(Color), typeof(CustomEntryContentView), Colors.Transparent);

    public static readonly BindableProperty InputColorProperty =
        BindableProperty.Create(nameof(InputColor), typeof(Color), typeof(CustomEntryContentView), Colors.Transparent);

    public static readonly BindableProperty InputBackgroundColorProperty =
        BindableProperty.Create(nameof(InputBackgroundColor), typeof(Color), typeof(CustomEntryContentView), Colors.Transparent);

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntryContentView), Colors.Transparent);

    public static readonly BindableProperty FocusBorderColorProperty =
        BindableProperty.Create(nameof(FocusBorderColor), typeof(Color), typeof(CustomEntryContentView), Colors.Transparent);

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// A unit key such as "V", shown beside the input and spelled out for screen readers.
    /// </summary>
    public string Units
    {
        get => (string)GetValue(UnitsProperty);
        set => SetValue(UnitsProperty, value);
    }

    public Color UnitsColor
    {
        get => (Color)GetValue(UnitsColorProperty);
        set => SetValue(UnitsColorProperty, value);
    }

    public Color InputColor
    {
        get => (Color)GetValue(InputColorProperty);
        set => SetValue(InputColorProperty, value);
    }

    public Color InputBackgroundColor
    {
        get => (Color)GetValue(InputBackgroundColorProperty);
        set => SetValue(InputBackgroundColorProperty, value);
    }

    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    public Color FocusBorderColor
    {
        get => (Color)GetValue(FocusBorderColorProperty);
        set => SetValue(FocusBorderColorProperty, value);
    }

    /// <summary>
    /// A plain property, not a bindable one, that reads and writes the inner Entry's Text. It needs
    /// InitializeComponent to have run first, since Entry is created there.
    /// </summary>
    public string Text
    {
        get => Entry.Text;
        set => Entry.Text = value;
    }

    /// <summary>
    /// Handlers are attached to the inner Entry itself, so the sender they receive is that Entry,
    /// not this view.
    /// </summary>
    public event EventHandler<TextChangedEventArgs> TextChanged
    {
        add => Entry.TextChanged += value;
        remove => Entry.TextChanged -= value;
    }

    public CustomEntryContentView()
    {
        InitializeComponent();
    }

    private static void OnDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Both values are read fresh on each call. Setting Title and then Units therefore yields
        // two descriptions, and only the last one uses both values.
        var control = (CustomEntryContentView)bindable;
        // For example, Title "Voltage" and Units "V" read as "Voltage in Volts".
        SemanticProperties.SetDescription(control.Entry,
            control.Title + " in " + Services.VoltageDrop.Constants.Units.GetFullUnit(control.Units));
    }

    private void OnEntryFocused(object? sender, FocusEventArgs e)
    {
        // Focus paints Wrapper with FocusBorderColor, and the Color converts to a solid brush.
        // OnEntryUnfocused restores BorderColor, so the two handlers must stay paired.
        Wrapper.Background = FocusBorderColor;
    }

    private void OnEntryUnfocused(object? sender, FocusEventArgs e)
    {
        Wrapper.Background = BorderColor;
    }
}
