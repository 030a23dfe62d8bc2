/*
 * Extends the MAUI Slider with two bindable properties, an integer step count and a list of
 * doubles, plus a public delegate field that takes a new slider value.
 */
namespace ZennoRa.Components.CustomSlider;

public class CustomSlider : Slider
{
    public delegate void SlideEventHandler(double newValue);

    public CustomSlider.SlideEventHandler SlideEvent;

    /// <summary>
    /// The step count defaults to 1 when no value is bound or set.
    /// </summary>
    public static readonly BindableProperty StepsProperty =
    BindableProperty.Create(nameof(Steps), typeof(int), typeof(CustomSlider), 1);

    public int Steps
    {
        get => (int)GetValue(StepsProperty);
        set => SetValue(StepsProperty, value);
    }

    /// <summary>
    /// The defaultValueCreator gives each slider its own empty list instead of one default list
    /// instance shared by every slider.
    /// </summary>
    public static readonly BindableProperty ValueRangeProperty =
    BindableProperty.Create(nameof(ValueRange), typeof(List<double>), typeof(CustomSlider),
        defaultValueCreator: bindable => new List<double>());

    public List<double> ValueRange
    {
        get => (List<double>)GetValue(ValueRangeProperty);
        set => SetValue(ValueRangeProperty, value);
    }
}
