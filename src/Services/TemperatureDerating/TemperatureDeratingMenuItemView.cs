/*
 * Builds a tappable row for one temperature derating menu item: a rounded, theme-colored card
 * showing the item's name and a chevron. Tapping the card raises MenuItemTapped with the same item
 * that was passed to the constructor. The constructor builds the whole layout in code, then starts
 * an asynchronous theme lookup that swaps the chevron image when it completes. Screen readers
 * treat the view as one element, described by the item's name.
 */
using Microsoft.Maui.Controls.Shapes;
using ZennoRa.Services.Api;
using ZennoRa.Services.Database.Models;
using ZennoRa.Services.Theme;

namespace ZennoRa.Services.TemperatureDerating
{
    public class TemperatureDeratingMenuItemView : ContentView
    {
        private TemperatureDeratingMenuItem _menuItem;
        /// <summary>
        /// Raised with the constructor's item on every tap; nothing happens when no handler is
        /// attached.
        /// </summary>
        public event EventHandler<TemperatureDeratingMenuItem.TemperatureDeratingMenuItemTappedEventArgs> MenuItemTapped;
        /// <summary>
        /// Starts as the plain grey image and is replaced once SetChevronSourceAsync picks a
        /// theme-specific one, after InitializeItem has returned.
        /// </summary>
        private Image _chevron;

        public TemperatureDeratingMenuItemView(TemperatureDeratingMenuItem menuItem)
        {
            _menuItem = menuItem;
            InitializeItem();
        }

        /// <summary>
        /// Calling this again builds a new card and chevron and replaces Content; MenuItemTapped
        /// handlers stay attached.
        /// </summary>
        public void InitializeItem()
        {
            // Create label
            var titleLabel = new Label
            {
                Text = _menuItem.Name,
                FontFamily = "MuseoSans-500",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // This is a dynamic resource, so the color follows later changes to TextPrimary; the
            // card background below uses Foreground in the same way.
            titleLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
            // Create chevron image
            _chevron = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = "chevron_right_grey.png"
            };
            // Container layout
            var stackLayout = new StackLayout
            {
                Children = { titleLabel, _chevron },
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Container Border
            var border = new Border
            {
                Content = stackLayout,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Stroke = Colors.Transparent,
                Padding = new Thickness(16),
                Margin = new Thickness(0)
            };
            border.SetDynamicResource(BackgroundColorProperty, "Foreground");

            // Create gesture
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                MenuItemTapped?.Invoke(this, new TemperatureDeratingMenuItem.TemperatureDeratingMenuItemTappedEventArgs(_menuItem));
            };
            border.GestureRecognizers.Add(tapGestureRecognizer);

            // Final setup
            AutomationProperties.SetExcludedWithChildren(border, true);
            Content = border;
            // The card and its children were excluded from accessibility, so this description and
            // the hint are what screen readers announce. A null name becomes an empty description.
            SemanticProperties.SetDescription(this, _menuItem.Name ?? "");
            SemanticProperties.SetHint(this, "Double tap to activate");

            // Not awaited, so InitializeItem returns before the chevron is updated.
            SetChevronSourceAsync();
        }

        private async void SetChevronSourceAsync()
        {
            var theme = await ThemeService.LoadTheme();
            // Unspecified means the system theme is followed. If the system theme is neither Dark
            // nor Light, the default grey image stays.
            if (theme == AppTheme.Unspecified)
            {
                var currentRequestedTheme = Application.Current.RequestedTheme;
                if (currentRequestedTheme == AppTheme.Dark)
                {
                    _chevron.Source = "chevron_right_grey_dark_theme.png";
                }
                else if (currentRequestedTheme == AppTheme.Light)
                {
                    _chevron.Source = "chevron_right_grey_light_theme.png";
                }
            }
            else if (theme == AppTheme.Dark)
            {
                _chevron.Source = "chevron_right_grey_dark_theme.png";
            }
            else if (theme == AppTheme.Light)
            {
                _chevron.Source = "chevron_right_grey_light_theme.png";
            }
        }
    }
}
