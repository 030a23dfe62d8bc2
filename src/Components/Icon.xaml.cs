/*
 * A reusable content view that shows an image inside a tappable container and raises OnClick when
 * the container is tapped. The image comes either from the bindable Source or from a base64 string
 * set through EncodedImage, and whichever is set last wins because both write the same inner
 * image. Width, height and padding are bindable and are pushed straight onto the inner image and
 * container by static change callbacks.
 */
namespace ZennoRa.Components;

public partial class Icon : ContentView
{
    /// <summary>
    /// Plain backing field, not a bindable property, so EncodedImage cannot be a binding target and
    /// has no change callback.
    /// </summary>
    private string _encodedImage;
    
    public string EncodedImage
    {
        get { return _encodedImage; }
        set
        {
            _encodedImage = value;
            
            // A null or empty string leaves the previously shown image in place rather than
            // clearing it.
            if (!string.IsNullOrEmpty(_encodedImage))
            {
                // The lambda reads the field when the stream is requested, so malformed base64
                // throws FormatException at that point, not in this setter.
                IconButton.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(_encodedImage)));
                // Re-applies the current IconWidth and IconHeight to the inner image.
                IconButton.WidthRequest = IconWidth;
                IconButton.HeightRequest = IconHeight;
            }
        }
    }
    
    public ImageSource Source
    {
        get => (ImageSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public Thickness IconPadding
    {
        get => (Thickness)GetValue(IconPaddingProperty);
        set => SetValue(IconPaddingProperty, value);
    }
    
    public double IconWidth
    {
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    public double IconHeight
    {
        get => (double)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    /// <summary>
    /// BindableProperty runs propertyChanged only when the new value differs from the old one.
    /// </summary>
    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Icon), null,
            BindingMode.TwoWay, propertyChanged: OnSourceChanged);

    public static readonly BindableProperty IconPaddingProperty =
        BindableProperty.Create(nameof(IconPadding), typeof(Thickness), typeof(Icon), new Thickness(),
            BindingMode.TwoWay, propertyChanged: OnPaddingChanged);
    
    public static readonly BindableProperty IconWidthProperty =
        BindableProperty.Create(nameof(IconWidth), typeof(double), typeof(Icon), 0.0,
            BindingMode.TwoWay, propertyChanged: OnWidthChanged);
    
    public static readonly BindableProperty IconHeightProperty =
        BindableProperty.Create(nameof(IconHeight), typeof(double), typeof(Icon), 0.0,
            BindingMode.TwoWay, propertyChanged: OnHeightChanged);
    
    public event EventHandler OnClick;
    
    public Icon()
    {
        InitializeComponent();
        
        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += (s, e) =>
        {
            // Handlers receive null event arguments, so they must not dereference e.
            OnClick?.Invoke(this, null);
        };
        Container.GestureRecognizers.Add(tapGesture);
    }

    private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (Icon)bindable;
        control.IconButton.Source = (ImageSource)newValue;
    }
    
    private static void OnPaddingChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (Icon)bindable;
        control.Container.Padding = (Thickness)newValue;
    }
    
    private static void OnWidthChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (Icon)bindable;
        control.IconButton.WidthRequest = (double)newValue;
    }
    
    private static void OnHeightChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (Icon)bindable;
        control.IconButton.HeightRequest = (double)newValue;
    }
}
