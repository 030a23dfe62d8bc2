// Stand-in for the CommunityToolkit.Maui package, which no registry here serves. It holds only the
// members that ZennoRa calls: the builder hook, the status bar behaviour and LazyView.
using CommunityToolkit.Maui.Behaviors;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Nothing to register: the behaviours and views below need no services.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// The status bar belongs to the phone, so this only keeps the colour the page asks for.
    /// </summary>
    public class StatusBarBehavior : Behavior<Page>
    {
        public static readonly BindableProperty StatusBarColorProperty =
            BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Black);

        public Color StatusBarColor
        {
            get => (Color)GetValue(StatusBarColorProperty);
            set => SetValue(StatusBarColorProperty, value);
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A view whose content is loaded on demand; subclasses load it and report that it is loaded.
    /// </summary>
    public abstract class LazyView : ContentView
    {
        public bool HasLazyViewLoaded { get; private set; }

        public abstract ValueTask LoadViewAsync(CancellationToken token = default);

        protected void SetHasLazyViewLoaded(bool hasLoaded) => HasLazyViewLoaded = hasLoaded;
    }
}
