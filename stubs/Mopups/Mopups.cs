// Stand-in for the Mopups package, which no registry here serves. Popups are kept on the service's
// own stack (not pushed as modal pages), hung under the application so that they take its resources.
namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
    }
}

namespace Mopups.Animations
{
    public enum MoveAnimationOptions
    {
        Bottom
    }

    /// <summary>How a popup would scale and slide in and out; there is no screen to animate here.</summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool BackgroundInputTransparent { get; set; }
        public Animations.ScaleAnimation? Animation { get; set; }
    }
}

namespace Mopups.Services
{
    using Mopups.Pages;

    public class MopupService
    {
        public static MopupService Instance { get; } = new();

        private readonly List<PopupPage> _popupStack = new();

        /// <summary>The popups on screen, the topmost last.</summary>
        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            _popupStack.Add(page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count > 0)
            {
                Remove(_popupStack[^1]);
            }
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            while (_popupStack.Count > 0)
            {
                Remove(_popupStack[^1]);
            }
            return Task.CompletedTask;
        }

        private void Remove(PopupPage page)
        {
            _popupStack.Remove(page);
            page.Parent = null;
        }
    }
}
