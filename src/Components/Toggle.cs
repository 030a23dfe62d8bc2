
/*
 * A tappable frame that shows a title and a circle indicator. Tapping only raises onSelect, and
 * the owner decides the new state: it calls SetState, which rebuilds the indicator, and it keeps
 * IsSelected in step itself.
 */
namespace ZennoRa.Components;

public class Toggle : Frame
{
	public delegate void OnSelect();
	public OnSelect onSelect;

	/// <summary>
	/// SetState does not change this flag, so callers set both.
	/// </summary>
	public bool IsSelected = false;
	private Grid ellipseHolder;
	public string Title;

	public Toggle(string title)
	{
		Title = title;

		// Add tap gesture recognizer
		var tap = new TapGestureRecognizer();
		// The tap never changes the look by itself, so a Toggle with no onSelect handler stays as
		// it is.
		tap.Tapped += (s, e) =>
		{
			onSelect?.Invoke();
		};
		GestureRecognizers.Add(tap);

		// Set basic properties
		SetDynamicResource(BackgroundColorProperty, "Foreground");
		Padding = new Thickness(18);
		HasShadow = false;

		// Create content
		var stackLayout = new StackLayout
		{
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.Fill
		};

		var label = new Label
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Text = title,
			FontSize = 18
		};
		label.SetDynamicResource(Label.TextColorProperty, "TextPrimary");

		ellipseHolder = new Grid
		{
			HorizontalOptions = LayoutOptions.End,
			WidthRequest = 24,
			HeightRequest = 24,
			MinimumWidthRequest = 24,
			MinimumHeightRequest = 24
		};

		ellipseHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
		ellipseHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

		// Must come after ellipseHolder is created, because SetState clears and fills it; every
		// toggle starts unselected.
		SetState(false);

		stackLayout.Children.Add(label);
		stackLayout.Children.Add(ellipseHolder);

		// Set frame properties
		CornerRadius = 8;
		Content = stackLayout;
		// Screen readers hear the title plus fixed theme wording and a hint.
		SetValue(SemanticProperties.DescriptionProperty, $"{title} theme toggle button");
		SetValue(SemanticProperties.HintProperty, "Tap to change theme");
	}

	public void SetState(bool isActive)
	{
		// Clearing first makes repeated calls replace the indicator rather than stack circles.
		ellipseHolder.Children.Clear();

		if (isActive)
		{
			var outerEllipse = new Microsoft.Maui.Controls.Shapes.Ellipse
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 24,
				HeightRequest = 24,
				MinimumWidthRequest = 24,
				MinimumHeightRequest = 24
			};
			outerEllipse.SetDynamicResource(Microsoft.Maui.Controls.Shapes.Ellipse.FillProperty, "Blue");

			// An 18-unit disc with a 2-unit stroke in the background colour sits on the 24-unit
			// blue disc, which draws a blue dot inside a blue ring.
			var innerEllipse = new Microsoft.Maui.Controls.Shapes.Ellipse
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 18,
				HeightRequest = 18,
				MinimumWidthRequest = 18,
				MinimumHeightRequest = 18,
				StrokeThickness = 2
			};
			innerEllipse.SetDynamicResource(Microsoft.Maui.Controls.Shapes.Ellipse.FillProperty, "Blue");
			innerEllipse.SetDynamicResource(Microsoft.Maui.Controls.Shapes.Ellipse.StrokeProperty, "Foreground");

			ellipseHolder.Children.Add(outerEllipse);
			ellipseHolder.Children.Add(innerEllipse);

			Grid.SetRow(outerEllipse, 0);
			Grid.SetRow(innerEllipse, 0);
			Grid.SetColumn(outerEllipse, 0);
			Grid.SetColumn(innerEllipse, 0);
		}
		else
		{
			// The unselected look is a single 24-unit circle with a gray 2-unit outline and a
			// transparent fill.
			var ellipse = new Microsoft.Maui.Controls.Shapes.Ellipse
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				StrokeThickness = 2
			};
			ellipse.SetDynamicResource(Microsoft.Maui.Controls.Shapes.Ellipse.StrokeProperty, "Gray");
			ellipse.Fill = new Color(0, 0, 0, 0);
			ellipse.WidthRequest = 24;
			ellipse.HeightRequest = 24;
			ellipse.MinimumWidthRequest = 24;
			ellipse.MinimumHeightRequest = 24;

			ellipseHolder.Children.Add(ellipse);
		}
	}
}
