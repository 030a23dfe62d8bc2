/*
 * Wraps an already built LedPanel in a CommunityToolkit LazyView and sets it as content at once,
 * so loading only has to mark the view as loaded.
 */
using CommunityToolkit.Maui.Views;
using ZennoRa.Services.Common.Models;

namespace ZennoRa.Components.Leds;
public class LazyLedPanel : LazyView
{
    public LedPanel LedPanel;
    public LazyLedPanel(LedPanel ledPanel)
    {
        LedPanel = ledPanel;
        Content = LedPanel;
    }

    public override async ValueTask LoadViewAsync(CancellationToken token = default)
    {
        this.SetHasLazyViewLoaded(true); // this tells control that view is loaded

        await Task.CompletedTask;
    }
}
