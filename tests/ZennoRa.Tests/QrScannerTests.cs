/*
 * Drives the QR scanner with scanned links and checks the frame colour, the message and the state
 * of the Open link button. Only the accepted host's link enables the button and opens in the
 * browser. Any other link shows the orange frame and a message, which are gone again after a wait.
 */
namespace ZennoRa.Tests;

public class QrScannerTests
{
    [Fact]
    public void OnlyLinksToTheAcceptedHostOpen()
    {
        using var run = new HostRun(HostRun.NewDataFolder());
        // The "wait 1200" command gives the orange invalid state time to clear before the screen
        // is read again.
        run.Send("tap QR code scanner icon", "scan https://qr-links.example/p/1", "tap Open link",
            "scan https://elsewhere.example/x", "wait 1200", "tap Close QR scanner icon");
        Assert.Equal(0, run.End());

        var scanner = run.ScreenAfter("tap QR code scanner icon");
        Assert.Contains("Scan a QR Code", scanner);
        Assert.Contains("[Open link (disabled)]", scanner);
        var valid = run.ScreenAfter("scan https://qr-links.example/p/1");
        Assert.Contains("<qr_frame_green.png>", valid);
        Assert.Contains("[Open link]", valid);
        Assert.Contains("(browser) https://qr-links.example/p/1", run.ScreenAfter("tap Open link"));
        var invalid = run.ScreenAfter("scan https://elsewhere.example/x");
        Assert.Contains("<qr_frame_orange.png> | Please scan a valid Braratia QR Code", invalid);
        Assert.Contains("[Open link (disabled)]", invalid);
        var again = run.ScreenAfter("wait 1200");
        Assert.Contains("<qr_frame_white.png>", again);
        Assert.DoesNotContain("Please scan", again);
        Assert.Contains("[MainPage]", run.ScreenAfter("tap Close QR scanner icon"));
    }
}
