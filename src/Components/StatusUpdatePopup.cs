/*
 * Builds a non-blocking status banner as a Mopups popup: a coloured strip anchored to the bottom
 * that holds a state icon, the message text and a close icon. The state value picks the colours
 * and the icon, and the close icon pops the popup off the Mopups stack. Nothing here closes it on
 * a timer, so it stays until it is closed.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Mopups.Pages;
using Mopups.Services;
using ZennoRa.Services;
using Font = Microsoft.Maui.Font;
using Label = Microsoft.Maui.Controls.Label;

namespace ZennoRa.Components
{
    public class StatusUpdatePopup : PopupPage
    {
        /// <summary>
        /// Only Success gets the green styling; every other value, which here is only Error, gets
        /// the red one.
        /// </summary>
        public enum StatusState
        {
            Error,
            Success
        }
        
        private const int MAX_HEIGHT_VALUE = 200;
        public StatusUpdatePopup(string text, StatusState state)
        {
            var close = new Icon
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 24,
                HeightRequest = 24,
                Margin = new Thickness(8,16,8,16),
                Source = "close_white.png",
            };
            // PopAsync with no page argument pops the topmost popup, so this closes this banner
            // only while it is on top of the stack.
            close.OnClick += (sender, e) => MopupService.Instance.PopAsync();
            HeightRequest = MAX_HEIGHT_VALUE;
            CloseWhenBackgroundIsClicked = false;
            // The background is transparent and lets input through, so taps reach the page below
            // and the banner does not block the app while it is shown.
            BackgroundInputTransparent = true;
            BackgroundColor = Colors.Transparent;
            var border = new Border
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(16,48),
                StrokeThickness = -1,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = new CornerRadius(8),      
                }
            };
            var container = new FlexLayout
            {
                BackgroundColor = Color.FromArgb(state == StatusState.Success ? "#508135" : "#AB403E") , 
                HeightRequest = 54,
                VerticalOptions = LayoutOptions.End, 
                HorizontalOptions = LayoutOptions.Fill,
                JustifyContent = FlexJustify.SpaceBetween,
                Direction = FlexDirection.Row
            };
            // The left tile is a square-cornered, lighter-shaded box that holds the 24x24 state
            // icon.
            container.Children.Add(new Border
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                
                Padding = new Thickness(8),
                StrokeThickness = 1,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                {
                    CornerRadius = new CornerRadius(0),
                },
                BackgroundColor = Color.FromArgb(state == StatusState.Success? "#72B84C" : "F35C58" ),
                Content = new Icon
                {
                    VerticalOptions = LayoutOptions.Center, 
                    WidthRequest = 24, 
                    HeightRequest = 24, 
                    Source = state == StatusState.Success ? "success.png" : "error_icon.png"
                }
            });

            container.Children.Add(new Microsoft.Maui.Controls.Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Text = text,
                FontSize = 14,
                TextColor = Colors.White
            });
            // The close icon is added last so that SpaceBetween pushes it to the right end of the
            // row.
            container.Children.Add(close);
            
            border.Content = container;

            Content = border;
        }
    }
}
