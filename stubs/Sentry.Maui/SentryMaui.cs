// Stand-in for the Sentry.Maui package, which no registry here serves. The crash-report service is
// not reached from here: the options are applied, and nothing is sent.
namespace Sentry.Maui
{
    public class SentryMauiOptions : SentryOptions
    {
        public bool AttachScreenshot { get; set; }
    }

    public static class SentryMauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
        {
            var options = new SentryMauiOptions();
            configureOptions(options);
            return builder;
        }
    }
}
