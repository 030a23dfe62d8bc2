/*
 * Main menu page that picks icons and a splash GIF to match the saved or system theme, plays the
 * GIF, fades the overlay away, and shows an announcement on the first visit. OnAppearing runs the
 * steps in order: ChangeTheme returns the GIF name that ApplyAnimation plays, then
 * OnFinishedAnimation hides the overlay and checks a database flag. System theme changes rerun
 * only the icon selection.
 */
using CommunityToolkit.Maui.Behaviors;
using ZennoRa.Pages;
using ZennoRa.Services.Database;
using ZennoRa.Services.Database.Models;
using ZennoRa.Services.Theme;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace ZennoRa;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Key of the row in the Flags table that records whether the announcement has been shown.
    /// </summary>
    private const string AnnouncementFlagKey = "AnnouncementShown";

    public MainPage()
    {
        InitializeComponent();
        // The handler swaps icons on a system theme change but discards the returned GIF name, so
        // the splash is not replayed.
        Application.Current!.RequestedThemeChanged += OnThemeChanged;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        Header.OnContentPageAppeared();
        // The theme must load first because its result names the GIF to play.
        var animationSource = await ChangeTheme();
        await ApplyAnimation(animationSource);
        await OnFinishedAnimation();
    }

    private async Task<string> ChangeTheme()
    {
        // Stays empty if an unspecified saved theme meets a system theme that is neither Dark nor
        // Light; the icons then keep their current sources.
        var animationSource = string.Empty;
        var appTheme = await ThemeService.LoadTheme();
        
        AppTheme actualTheme;
        switch (appTheme)
        {
            // An unspecified saved theme follows the system's requested theme.
            case AppTheme.Unspecified:
                actualTheme = Application.Current.RequestedTheme;
                switch (actualTheme)
                {
                    case AppTheme.Dark:
                        IconLed.Source = "icon_led_white.png";
                        IconCableCalc.Source = "icon_cable_calc_white.png";
                        IconTempDerating.Source = "icon_temp_derating_white.png";
                        animationSource = "animation_dark.gif";
                        break;
                    case AppTheme.Light:
                        IconLed.Source = "icon_led_black.png";
                        IconCableCalc.Source = "icon_cable_calc_black.png";
                        IconTempDerating.Source = "icon_temp_derating_black.png";
                        animationSource = "animation_light.gif";
                        break;
                }
                break;
            case AppTheme.Dark:
                IconLed.Source = "icon_led_white.png";
                IconCableCalc.Source = "icon_cable_calc_white.png";
                IconTempDerating.Source = "icon_temp_derating_white.png";
                animationSource = "animation_dark.gif";
                break;
            case AppTheme.Light:
                IconLed.Source = "icon_led_black.png";
                IconCableCalc.Source = "icon_cable_calc_black.png";
                IconTempDerating.Source = "icon_temp_derating_black.png";
                animationSource = "animation_light.gif";
                break;
        }

        return animationSource;
    }
    
    private async void OnThemeChanged(object? sender, EventArgs e)
    {
        Console.WriteLine("on ChangeTheme");
        await ChangeTheme();
    }
    
    private async Task OnFinishedAnimation()
    {
        await AnimationBackground.FadeTo(0, 800);
        AnimationBackground.IsVisible = false;
        await Task.Delay(200);
        // FirstOrDefaultAsync returns null when no row with this key exists yet.
        var announcementFlag = await AppDatabase.Instance.Flags.Where(f => f.Key == AnnouncementFlagKey).FirstOrDefaultAsync();
        // A missing row or a false value both count as not yet shown.
        if (announcementFlag == null || !announcementFlag.Value)
        {
            Announcement.IsVisible = true;
            
            // Insert a new row on the first run, otherwise update the existing one, so the key
            // keeps a single row.
            if (announcementFlag == null)
            {
                announcementFlag = new AppFlag
                {
                    Key = AnnouncementFlagKey,
                    Value = true
                };
                await AppDatabase.Instance.Connection.InsertAsync(announcementFlag);
            }
            else
            {
                announcementFlag.Value = true;
                await AppDatabase.Instance.Connection.UpdateAsync(announcementFlag);
            }
        }
    }
    
    private async Task ApplyAnimation(string animationSource)
    {
        AnimationGif.IsVisible = true;
        AnimationGif.Source = animationSource;
        // Short pause after setting the source before playback starts.
        await Task.Delay(100);
        AnimationGif.IsAnimationPlaying = true;
        // Playback runs for about 2050 ms before it is stopped.
        await Task.Delay(2050);
        AnimationGif.IsAnimationPlaying = false;
    }
    
    private void VoltageDropButton_Clicked(object? sender, EventArgs e)
    {
        // PushAsync is not awaited, and false turns off the page transition animation.
        Navigation.PushAsync(new VoltageDrop(), false);
    }

    private void TemperatureDeratingButton_Clicked(object? sender, EventArgs e)
    {
        Navigation.PushAsync(new TemperatureDeratingMenu(), false);
    }

    private void DevicesListButton_Clicked(object? sender, EventArgs e)
    {
        Navigation.PushAsync(new DeviceList(), false);
        Console.WriteLine("DevicesListButton_Clicked");
    }
}
