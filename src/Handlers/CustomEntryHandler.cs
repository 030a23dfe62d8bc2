/*
 * Adds a step to MAUI's shared Entry mapper that, for CustomEntry views only, removes the Android
 * native control's background drawable and padding, then clears the background again on each focus
 * change and touch.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Microsoft.Maui.Handlers;
using ZennoRa.Components.CustomEntry;

namespace ZennoRa.Handlers;

public static class CustomEntryHandler
{
    public static void RemoveBorders()
    {
        EntryHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
        {
            // The appended mapping runs for every Entry handler, so this type check confines the
            // change to CustomEntry.
            if (view is CustomEntry)
            {
                handler.PlatformView.Background = null;
                handler.PlatformView.SetPadding(0, 0, 0, 0);
                handler.PlatformView.FocusChange += (sender, e) =>
                                                     {
                                                         handler.PlatformView.Background = null;
                                                     };
                handler.PlatformView.Touch += (sender, e) =>
                                              {
                                                    handler.PlatformView.Background = null;
                                              };
            }
        });
    }
}
