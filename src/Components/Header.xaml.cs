/*
 * A page header control whose bindable properties, set by the hosting page, fill the title text
 * and switch header elements on and off. Showing the back button hides the logo.
 * OnContentPageAppeared picks light or dark image files, preferring the theme saved through
 * ThemeService over the system theme, and runs again whenever the system theme changes. The back,
 * settings and QR buttons navigate, while the voltage-drop info button only raises an event for
 * the page to handle.
 */
using Microsoft.Maui.Controls;
using ZennoRa.Pages;
using ZennoRa.Services.Theme;
using Console = System.Console;
using Thickness = Microsoft.Maui.Thickness;

namespace ZennoRa.Components;

public partial class Header
{
    /// <summary>
    /// Caps the length Title returns: 24 characters when the main page is under 400 wide, otherwise
    /// 30.
    /// </summary>
    private const int titleMaxCharacterLengthSM = 24;
    private const int titleMaxCharacterLengthMD = 30;

    /// <summary>
    /// The change callback writes the new value straight into the TitleText label, so the length
    /// cap in the Title getter applies only to reads of the property.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create("Title", typeof(string), typeof(Label), null, BindingMode.OneWay, null,
            onTitleChanged);

    /// <summary>
    /// True shows the settings icon.
    /// </summary>
    public static readonly BindableProperty ShowSettingsProperty =
        BindableProperty.Create("ShowSettings", typeof(bool), typeof(Header), false);

    public static readonly BindableProperty ShowQrProperty =
        BindableProperty.Create("ShowQr", typeof(bool), typeof(Header), false);

    public static readonly BindableProperty ShowDividerProperty =
        BindableProperty.Create("ShowDivider", typeof(bool), typeof(Header), false);

    public static readonly BindableProperty IsVoltageDropProperty =
        BindableProperty.Create("IsVoltageDrop", typeof(bool), typeof(Header), false);

    /// <summary>
    /// The change callback runs only when the value actually changes. Until this property is set to
    /// true, Logo keeps its visibility from the XAML.
    /// </summary>
    public static readonly BindableProperty ShowBackButtonProperty =
        BindableProperty.Create("ShowBackButton", typeof(bool), typeof(Header), false, BindingMode.OneWay, null,
            onShowBackButtonChanged);

    public string Title
    {
        get
        {
            // A null title becomes "" so the length check below cannot throw.
            string? title = (string)GetValue(TitleProperty) ?? "";
            // Width is read on every get, so the result follows the current page width. Example: a
            // 35-character title on a 360-wide page returns its first 24 characters plus "...".
            int maxCharacter = Application.Current.MainPage.Width < 400 ? titleMaxCharacterLengthSM : titleMaxCharacterLengthMD;
            if (title.Length <= maxCharacter)
            {
                return title;
            }

            return title.Substring(0, maxCharacter) + "...";
        }
        set => SetValue(TitleProperty, value);
    }

    public bool ShowSettings
    {
        get => (bool)GetValue(ShowSettingsProperty);
        set => SetValue(ShowSettingsProperty, value);
    }

    public bool ShowQr
    {
        get => (bool)GetValue(ShowQrProperty);
        set => SetValue(ShowQrProperty, value);
    }

    public bool ShowDivider
    {
        get => (bool)GetValue(ShowDividerProperty);
        set => SetValue(ShowDividerProperty, value);
    }

    public bool IsVoltageDrop
    {
        get => (bool)GetValue(IsVoltageDropProperty);
        set => SetValue(IsVoltageDropProperty, value);
    }

    public bool ShowBackButton
    {
        get => (bool)GetValue(ShowBackButtonProperty);
        set => SetValue(ShowBackButtonProperty, value);
    }

    private static void onShowBackButtonChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        var header = (Header)bindable;
        header.Logo.IsVisible = !(bool)newValue;
    }

    private static void onTitleChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        var header = (Header)bindable;
        header.TitleText.Text = (string)newValue;
    }

    public Header()
    {
        InitializeComponent();
        // A system theme switch reapplies the image set through the same path used when a page
        // appears.
        Application.Current.RequestedThemeChanged += OnThemeChanged;
    }

    private void OnThemeChanged(object? sender, EventArgs e)
    {
        OnContentPageAppeared();
    }

    /// <summary>
    /// A saved Dark or Light theme wins. Only a saved Unspecified theme falls back to the system
    /// theme. If both are Unspecified, no case matches and the current image sources stay as they
    /// are.
    /// </summary>
    public async void OnContentPageAppeared()
    {
        AppTheme loadedTheme = await ThemeService.LoadTheme();
        if (loadedTheme == AppTheme.Unspecified)
            switch (Application.Current.RequestedTheme)
            {
                case AppTheme.Dark:
                    IconBack.Source = "back_blue_dark_theme.png";
                    Logo.Source = "braratia_logo_white.png";
                    QrIcon.Source = "qrcode_dark_theme.png";
                    SettingsIcon.Source = "settings_dark.png";
                    VoltageDropInfoIcon.Source = "icon_info_button_default_dark_theme.png";
                    break;
                case AppTheme.Light:
                    IconBack.Source = "back_blue_light_theme.png";
                    Logo.Source = "braratia_logo_blue.png";
                    QrIcon.Source = "qrcode_light_theme.png";
                    SettingsIcon.Source = "settings_light.png";
                    VoltageDropInfoIcon.Source = "icon_info_button_default_light_theme.png";
                    break;
            }
        else if (loadedTheme == AppTheme.Dark)
        {
            IconBack.Source = "back_blue_dark_theme.png";
            Logo.Source = "braratia_logo_white.png";
            QrIcon.Source = "qrcode_dark_theme.png";
            SettingsIcon.Source = "settings_dark.png";
            VoltageDropInfoIcon.Source = "icon_info_button_default_dark_theme.png";
        }
        else if (loadedTheme == AppTheme.Light)
        {
            IconBack.Source = "back_blue_light_theme.png";
            Logo.Source = "braratia_logo_blue.png";
            QrIcon.Source = "qrcode_light_theme.png";
            SettingsIcon.Source = "settings_light.png";
            VoltageDropInfoIcon.Source = "icon_info_button_default_light_theme.png";
        }
    }

    private async void BackButton_OnClicked(object? sender, EventArgs e)
    {
        // Pops the main page's navigation stack without animation, and the returned task is not
        // awaited.
        Application.Current.MainPage.Navigation.PopAsync(false);
        return;
    }

    private void SettingsButton_OnClicked(object? sender, EventArgs e)
    {
        // Settings opens without animation, unlike the QR scanner below, which uses the default
        // animation.
        Navigation.PushAsync(new SettingsPage(), false);

        Console.WriteLine("Settings clicked");
    }

    private void Qr_OnClicked(object? sender, EventArgs e)
    {
        Navigation.PushAsync(new QRcodeScanner());
        Console.WriteLine("Qr clicked");
    }

    public delegate void VoltageDropClickedEventHandler(object? sender, EventArgs e);

    /// <summary>
    /// Raised only by the info button, passing that button as sender, so the hosting page decides
    /// what to show. With no subscribers, a click does nothing.
    /// </summary>
    public event VoltageDropClickedEventHandler? VoltageDropClicked;

    private void VoltageDropInfo_OnClicked(object? sender, EventArgs e)
    {
        VoltageDropClicked?.Invoke(sender, e);
    }
}
