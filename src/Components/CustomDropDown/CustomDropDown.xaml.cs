/*
 * A .NET MAUI dropdown view whose bindable color properties restyle named XAML elements, and whose
 * list shows every option except the current selection. All five color properties send their
 * changes through one handler that reapplies the unfocused colors. Tapping the header toggles a
 * private focus flag, applies focus or unfocus styling, shows or hides the list and flips the
 * chevron. Tapping a list item writes SelectedOption, which signals a change to FilteredOptions so
 * the list rebuilds without that item, and then closes the dropdown the same way.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace ZennoRa.Components.CustomDropDown;

public partial class CustomDropDown : ContentView
{
    public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(
                propertyName: "BorderColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomDropDown),
                defaultValue: Colors.Transparent,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnColorsChanged
            );

    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    public static readonly BindableProperty InputColorProperty =
            BindableProperty.Create(
                propertyName: "InputColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomDropDown),
                defaultValue: Colors.Transparent,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnColorsChanged
            );

    public Color InputColor
    {
        get => (Color)GetValue(InputColorProperty);
        set => SetValue(InputColorProperty, value);
    }

    public static readonly BindableProperty InputFocusColorProperty =
            BindableProperty.Create(
                propertyName: "InputFocusColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomDropDown),
                defaultValue: Colors.Transparent,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnColorsChanged
            );

    public Color InputFocusColor
    {
        get => (Color)GetValue(InputFocusColorProperty);
        set => SetValue(InputFocusColorProperty, value);
    }

    public static readonly BindableProperty FocusBorderColorProperty =
            BindableProperty.Create(
                propertyName: "FocusBorderColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomDropDown),
                defaultValue: Colors.Transparent,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnColorsChanged
            );

    public static readonly BindableProperty InputBackgroundColorProperty =
            BindableProperty.Create(
                propertyName: "InputBackgroundColor",
                returnType: typeof(Color),
                declaringType: typeof(CustomDropDown),
                defaultValue: Colors.Transparent,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnColorsChanged
            );

    public Color FocusBorderColor
    {
        get => (Color)GetValue(FocusBorderColorProperty);
        set => SetValue(FocusBorderColorProperty, value);
    }

    public Color InputBackgroundColor
    {
        get => (Color)GetValue(InputBackgroundColorProperty);
        set => SetValue(InputBackgroundColorProperty, value);
    }

    /// <summary>
    /// All five color properties share this handler, so changing any one of them reapplies the
    /// whole unfocused palette.
    /// </summary>
    private static void OnColorsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (CustomDropDown)bindable;
        control.UpdateColors();
    }

    /// <summary>
    /// Applies the unfocused look whatever IsFocused is, so a color set while the list is open
    /// replaces the focus colors until the next toggle.
    /// </summary>
    private void UpdateColors()
    {
        Wrapper.Background = BorderColor;
        StackLayout.BackgroundColor = InputBackgroundColor;
        OptionLabel.TextColor = InputColor;
    }

    /// <summary>
    /// The default collection is created once for the property, so every dropdown that never sets
    /// Options reads that same instance.
    /// </summary>
    public static readonly BindableProperty OptionsProperty =
        BindableProperty.Create(
            propertyName: "Options",
            returnType: typeof(ObservableCollection<string>),
            declaringType: typeof(CustomDropDown),
            defaultValue: new ObservableCollection<string>(),
            propertyChanged: null
        );

    public static readonly BindableProperty SelectedOptionProperty =
        BindableProperty.Create(
            propertyName: "SelectedOption",
            returnType: typeof(string),
            declaringType: typeof(CustomDropDown),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            // Tells the list binding to re-read FilteredOptions, so the new selection leaves the
            // list, whether the setter or a binding set it.
            propertyChanged: (bindable, oldValue, newValue) =>
                ((CustomDropDown)bindable).OnPropertyChanged(nameof(FilteredOptions))
        );

    public ObservableCollection<string> Options
    {
        get => (ObservableCollection<string>)GetValue(OptionsProperty);
        set => SetValue(OptionsProperty, value);
    }

    public string SelectedOption
    {
        get => (string)GetValue(SelectedOptionProperty);
        set
        {
            SetValue(SelectedOptionProperty, value);
        }
    }

    /// <summary>
    /// Builds a fresh collection on each read, so edits to Options reach the list only when a
    /// change to FilteredOptions is raised. Except also drops duplicates: Options {"A","B","A"}
    /// with SelectedOption "B" yields {"A"}, and with a null selection it yields the distinct
    /// options.
    /// </summary>
    public ObservableCollection<string> FilteredOptions
    {
        get { return new ObservableCollection<string>(Options.Except(new List<string> { SelectedOption })); }
    }

    public CustomDropDown()
    {
        InitializeComponent();
    }

    void OnDropDownTapped(object sender, EventArgs eventArgs)
    {
        Console.WriteLine("Tapped!");

        // The flag, not the list's visibility, chooses the styling. The visibility and chevron
        // lines below toggle on their own, so they stay in step only while every change goes
        // through this method or the item handler.
        IsFocused = !IsFocused;

        if (IsFocused)
        {
            OnFocus();
        }
        else
        {
            OnUnfocus();
        }

        CollectionView.IsVisible = !CollectionView.IsVisible;
        // Rotation alternates between 0 and 180, and any other starting value becomes 0 on the
        // first tap.
        Chevron.Rotation = Chevron.Rotation == 0 ? 180 : 0;
    }

    private bool IsFocused { get; set; }

    private async void OnFocus()
    {
        // Setting HeightRequest to -1 lets the wrapper size itself to fit the open list, and
        // OnUnfocus restores the fixed 64.
        Wrapper.Background = FocusBorderColor;
        Wrapper.HeightRequest = -1;
        OptionLabel.TextColor = InputFocusColor;
    }

    private void OnUnfocus()
    {
        Wrapper.Background = BorderColor;
        Wrapper.HeightRequest = 64;
        OptionLabel.TextColor = InputColor;
    }

    /// <summary>
    /// The chosen string comes from the tapped Label's BindingContext. A tap from another sender
    /// type or a non-string context changes nothing.
    /// </summary>
    void OnCollectionViewItemTapped(object sender, EventArgs e)
    {
        var selectedOption = (sender as Label)?.BindingContext as string;

        if (selectedOption != null)
        {
            // This raises the FilteredOptions change, so the chosen item leaves the list and the
            // previous selection returns to it.
            SelectedOption = selectedOption;

            // Items can only be tapped while the list is open, so these steps restore unfocused
            // styling, hide the list and flip the chevron back.
            IsFocused = false;
            OnUnfocus();

            CollectionView.IsVisible = !CollectionView.IsVisible;
            Chevron.Rotation = Chevron.Rotation == 0 ? 180 : 0;
        }
    }

}
