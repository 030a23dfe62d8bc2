using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using ZennoRa.Services.Content;
using ZennoRa.Services.Database;
using Sentry.Maui;
using ZXing.Net.Maui.Controls;
using Mopups.Hosting;
#if ANDROID
using ZennoRa.Handlers;
using ZennoRa.Renderers;
#endif
using ZennoRa.Components.CustomSlider;

namespace ZennoRa
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .UseBarcodeReader()
                .ConfigureMopups()
                .UseSentry(options =>
                {
                    // Placeholder DSN; events are only sent once a real project DSN is set here.
                    options.Dsn = "YOUR_SENTRY_DSN";
                    options.AttachScreenshot = true;
                    options.AttachStacktrace = true;
                    options.Debug = false;
                    // A rate of 1.0 traces every transaction.
                    options.TracesSampleRate = 1.0;
                    options.Environment = "production";

                })
                .ConfigureMauiHandlers(handlers =>
                {
                    // Applies the borderless entry mapping before the custom slider renderer is
                    // registered.
#if ANDROID
                    CustomEntryHandler.RemoveBorders();
                    handlers.AddCompatibilityRenderer(typeof(CustomSlider), typeof(CustomSliderRenderer));
#endif
                })
#if ANDROID
                .UseMauiCompatibility()
#endif
                .ConfigureMopups()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("MuseoSans_500.otf", "MuseoSans-500");
                });



            // One database instance is shared across the whole app.
            builder.Services.AddSingleton<AppDatabase>();


            return builder.Build();
        }
    }
}
