/*
 * A camera page that reads QR codes, checks whether the decoded text is an absolute URI with one
 * fixed host, and shows the result through coloured frames, a label, screen reader announcements
 * and an open-link button. The detection handler only sets State. A repeating animation polls
 * State and updates the label and announcements when it differs from PreviousState. A one-second
 * timer returns State to Scanning after the most recent detection. OnAppearing starts the poll and
 * sets reader options, and OnDisappearing stops it.
 */
using ZXing.Net.Maui;

namespace ZennoRa.Pages;

public partial class QRcodeScanner
{
    /// <summary>
    /// Scanning and Disabled both show the white frame with the button off; Disabled is entered
    /// only when setting the reader options throws.
    /// </summary>
    public enum ScanState
    {
        Scanning,
        Invalid,
        Valid,
        Disabled
    }

    /// <summary>
    /// Commit gets _animationRate as the tick interval and this as the length in milliseconds, so
    /// the callback runs about ten times per cycle, and the repeat callback restarts every cycle.
    /// </summary>
    const int _animationLength = 100;
    const int _animationRate = 10;
    public Uri? ValidURI;
    public bool isScanned;
    public string? ResultText { get; set; }
    CancellationTokenSource? _scanResetCts;
    Animation animation;
    public ScanState State;
    public ScanState PreviousState;

    public QRcodeScanner()
    {
        InitializeComponent();

        State = ScanState.Scanning;

        animation = new Animation(
            async (v) =>
            {
                // Returning early when nothing changed means the label is written and the screen
                // reader speaks once per transition, not on every tick.
                if (PreviousState == State)
                {
                    return;
                }

                UpdateFrame(State);

                switch (State)
                {
                    case ScanState.Invalid:
                        ResultLabel.Text = "Please scan a valid Braratia QR Code";
                        SemanticScreenReader.Default.Announce("Qr code is not valid. Please scan a valid Braratia QR Code.");
                        break;
                    case ScanState.Valid:
                        ResultLabel.Text = "";
                        SemanticScreenReader.Default.Announce("Qr code is valid. Press on Open link button.");
                        break;
                    default:
                        ResultLabel.Text = "";
                        break;
                }

                // Set only after the UI work, so the next tick sees the new state as handled.
                PreviousState = State;
            }, 0, 10);

        InitializeOverlayFrame();
    }

    public void UpdateFrame(ScanState state)
    {
        if (state == ScanState.Disabled)
        {
            FrameWhite.IsVisible = true;
            FrameOrange.IsVisible = false;
            FrameGreen.IsVisible = false;
            OpenLinkButton.IsEnabled = false;
        }
        else
        {
            FrameWhite.IsVisible = state == ScanState.Scanning;
            FrameOrange.IsVisible = state == ScanState.Invalid;
            FrameGreen.IsVisible = state == ScanState.Valid;
            OpenLinkButton.IsEnabled = state == ScanState.Valid;
        }

        // Green for Valid and grey otherwise, applied in every state including Disabled.
        OpenLinkButton.BackgroundColor = state == ScanState.Valid
            ? Color.FromHex("#72B84C")
            : Color.FromHex("#504F4B");
        OpenLinkButton.TextColor = Services.Content.ContentService.GetResource<Color>("TextButtonDefault");
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The poll runs while the page is shown; OnDisappearing stops it.
        animation.Commit(this, "QrUpdateThread", _animationRate, _animationLength, Easing.Linear, (v, c) => { }, () => true);

        try
        {
            cameraBarcodeReaderView.Options = new BarcodeReaderOptions
            {
                Formats = BarcodeFormats.TwoDimensional,
                AutoRotate = true,
                Multiple = true
            };
        }
        catch (Exception)
        {
            Console.WriteLine("No video capture device available.");
            // The poll compares State with PreviousState, so this state is not announced until it
            // changes; the UpdateFrame call below shows the white frame right away.
            State = ScanState.Disabled;
        }

        UpdateFrame(State);
    }

    protected override void OnDisappearing()
    {
        this.AbortAnimation("QrUpdateThread");
        base.OnDisappearing();
    }

    void InitializeOverlayFrame()
    {
        OverlayImage.SizeChanged += OnOverlayFrameSizeChanged;
    }

    void OnOverlayFrameSizeChanged(object? sender, EventArgs args)
    {
        // With a width of 400 and a height of 800, the reference is 400 and the overlay request is
        // 0.8 × 400 × 7 = 2240. Each frame then takes a seventh of the overlay's current height,
        // which is 320 once that request is applied.
        double reference = Math.Min(Width, Height);

        OverlayImage.HeightRequest = 0.8 * reference * 7;
        OverlayImage.WidthRequest = 0.8 * reference * 7;

        FrameOrange.HeightRequest = OverlayImage.Height / 7;
        FrameOrange.WidthRequest = OverlayImage.Height / 7;

        FrameGreen.HeightRequest = OverlayImage.Height / 7;
        FrameGreen.WidthRequest = OverlayImage.Height / 7;

        FrameWhite.HeightRequest = OverlayImage.Height / 7;
        FrameWhite.WidthRequest = OverlayImage.Height / 7;
    }

    async void StartScanResetTimer()
    {
        // Cancelling the previous token restarts the countdown on each detection, so the reset
        // happens one second after the last code seen.
        _scanResetCts?.Cancel();
        _scanResetCts = new CancellationTokenSource();
        var token = _scanResetCts.Token;

        try
        {
            await Task.Delay(TimeSpan.FromSeconds(1), token);
            isScanned = false;
            State = ScanState.Scanning;
        }
        catch (TaskCanceledException)
        {
            // Ignore
        }
    }

    void BarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // Values are joined with no separator, so with Multiple enabled two codes in view form one
        // string.
        var barcodes = "";

        if (e.Results != null)
        {
            foreach (var barcode in e.Results)
            {
                Console.WriteLine(barcode.Value);
                barcodes += barcode.Value;
            }

            ResultText = barcodes;

            // On failure testUri is null, which IsBraratiaLink treats as invalid.
            Uri.TryCreate(ResultText, UriKind.Absolute, out var testUri);

            State = IsBraratiaLink(testUri) ? ScanState.Valid : ScanState.Invalid;

            // Stored even when invalid; the button stays disabled unless State is Valid.
            ValidURI = testUri;

            isScanned = true;
            StartScanResetTimer();
        }
        else
        {
            Console.WriteLine("NULL" + ResultText);
        }
    }

    bool IsBraratiaLink(Uri? uri)
    {
        if (uri == null)
        {
            return false;
        }
        Console.WriteLine($"URI: {uri}");
        // Only the host is compared, ignoring case; the scheme, port and path are not checked.
        return uri.Host.Equals("qr-links.example", StringComparison.OrdinalIgnoreCase);
    }

    void Icon_OnOnClick(object? sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    void OpenLinkButton_OnClicked(object? sender, EventArgs e)
    {
        Launcher.Default.OpenAsync(ValidURI);
    }
}
