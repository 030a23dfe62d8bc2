/*
 * Builds a list tile for one device: a thumbnail, the device name and a chevron sit in a
 * three-column grid inside a frame. Tapping anywhere on the frame raises ProductItemTapped with
 * that device. Screen readers see the panel as one item with a description and hint, because the
 * frame and its children are excluded. The constructor starts an unawaited theme load that sets
 * the chevron image later, so the chevron can show briefly with no image.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using ZennoRa.Services.Common.Models;
using ZennoRa.Services.LedCodes.Events;
using ZennoRa.Services.Theme;
using Device = ZennoRa.Services.Common.Models.Device;

namespace ZennoRa.Components;

/// <summary>
/// DevicePanel: touch-first, accessible device tile used in lists.
/// - Frame and its children excluded from accessibility tree
/// - Panel exposes semantic description + hint for Screen Readers
/// </summary>
public class DevicePanel : ContentView
{
    /// <summary>
    /// Raised from the frame's tap handler with the device passed to the constructor. The
    /// null-conditional invoke skips the call when nobody has subscribed yet.
    /// </summary>
    public event EventHandler<ProductItemTappedEventArgs> ProductItemTapped;

    /// <summary>
    /// Set once in the constructor. The tap handler uses the captured constructor argument, not
    /// this field, so reassigning the field does not change what the event carries.
    /// </summary>
    public Device Device;

    /// <summary>
    /// Kept as a field so SetChevronSourceAsync can assign its Source after the constructor has
    /// returned.
    /// </summary>
    private Image chevron;

    public DevicePanel(Device device)
    {
        Device = device;

        // --- Image (decorative product thumbnail) ---
        var deviceImage = new Image
        {
            WidthRequest = 56,
            HeightRequest = 56,
            VerticalOptions = LayoutOptions.Center,
            Source = device.GetImageSource()
        };


        // --- Title ---
        var nameLabel = new Label
        {
            Text = device.Name,
            FontSize = 18,
            VerticalOptions = LayoutOptions.Fill,
            Margin = new Thickness(8, 0),
        };

        // --- Chevron ---
        chevron = new Image
        {
            WidthRequest = 24,
            HeightRequest = 24,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.EndAndExpand,
        };


        // --- Layout content (row) ---
        var content = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            ColumnSpacing = 8,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0)
        };

        content.Children.Add(deviceImage);
        content.Children.Add(nameLabel);
        content.Children.Add(chevron);

        // Children are added first and given columns afterwards. Without these calls, all three
        // would overlap in column 0.
        Grid.SetColumn(deviceImage, 0);
        Grid.SetColumn(nameLabel, 1);
        Grid.SetColumn(chevron, 2);

        // --- Frame (container) ---
        var frame = new Frame
        {
            Content = content,
            Padding = new Thickness(16),
            Margin = new Thickness(0),
            CornerRadius = 8,
            HasShadow = false,
        };

        // Prevent children interfering with accessibility tree (TalkBack/Voiceover)
        AutomationProperties.SetExcludedWithChildren(frame, true);

        // --- Gesture (whole tile tappable) ---
        var tap = new TapGestureRecognizer();
        // Attached to the frame rather than to a child, so a tap anywhere inside the padded tile
        // fires it.
        tap.Tapped += async (s, e) =>
        {
            ProductItemTapped?.Invoke(this, new ProductItemTappedEventArgs(device));
        };
        frame.GestureRecognizers.Add(tap);

        // Assemble
        Content = frame;

        // Configure accessibility on the panel root so Screen Readers treat this as a single actionable item.
        SetChevronSourceAsync();
        // A null device name becomes an empty description instead of passing null.
        SemanticProperties.SetDescription(this, device.Name ?? "");
        SemanticProperties.SetHint(this, "Double tap to inspect this device");
    }


    /// <summary>
    /// A saved Light or Dark theme wins. A saved Unspecified falls back to the system's requested
    /// theme. For example, Unspecified saved with the system in Dark mode gives the dark-theme
    /// chevron.
    /// </summary>
    private async void SetChevronSourceAsync()
    {
        var theme = await ThemeService.LoadTheme();
        if (theme == AppTheme.Unspecified)
        {
            var currentTheme = Application.Current.RequestedTheme;
            if (currentTheme == AppTheme.Dark)
            {
                chevron.Source = "chevron_right_grey_dark_theme.png";
            }
            else if (currentTheme == AppTheme.Light)
            {
                chevron.Source = "chevron_right_grey_light_theme.png";
            }
        }
        else if (theme == AppTheme.Dark)
        {
            chevron.Source = "chevron_right_grey_dark_theme.png";
        }
        else if (theme == AppTheme.Light)
        {
            chevron.Source = "chevron_right_grey_light_theme.png";
        }
    }
}
