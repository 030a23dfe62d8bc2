// Stand-in for the ZXing.Net.MAUI.Controls package, which no registry here serves. The camera is a
// device: CameraBarcodeReaderView raises BarcodesDetected with whatever codes the camera hands it.
namespace ZXing.Net.Maui
{
    public enum BarcodeFormats
    {
        TwoDimensional
    }

    public class BarcodeReaderOptions
    {
        public BarcodeFormats Formats { get; set; }
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
    }

    public class BarcodeResult
    {
        public BarcodeResult(string value) => Value = value;

        public string Value { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;

        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }

    public class CameraBarcodeReaderView : View
    {
        public BarcodeReaderOptions Options { get; set; } = new();

        public event EventHandler<BarcodeDetectionEventArgs>? BarcodesDetected;

        /// <summary>Called by the camera with the codes that it read in one frame.</summary>
        public void OnCodesRead(params string[] values) =>
            BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(values.Select(v => new BarcodeResult(v)).ToArray()));
    }
}
