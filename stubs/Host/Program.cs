// The phone stand-in: starts ZennoRa as Android's MainApplication does (MauiProgram.CreateMauiApp),
// plays the platform's part headless, prints the screen and takes one typed command a line:
// tap TEXT | type NAME TEXT | slide NAME POSITION | scan TEXT | theme light|dark | wait MS.
using System.Reflection;
using Host;
using Microsoft.Maui.Animations;
using Mopups.Services;
using ToolkitApi;
using ZennoRa;
using ZennoRa.Components.CustomSlider;
using ZennoRa.Services.Content;
using ZXing.Net.Maui.Controls;

const int Settle = 400;
var screen = Console.Out;
// The app's own log goes to stderr, the screen to stdout.
Console.SetOut(Console.Error);

var data = Environment.GetEnvironmentVariable("ZENNORA_DATA")
           ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZennoRa");
Directory.CreateDirectory(data);
if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TOOLKIT_API_URL")))
{
    Environment.SetEnvironmentVariable("TOOLKIT_API_URL", ToolkitApiServer.Start(ToolkitApiServer.FreePort()));
}

var loop = new UiLoop();
SynchronizationContext.SetSynchronizationContext(loop);
DispatcherProvider.SetCurrent(loop);
var appInfo = new PhoneAppInfo();
SetPlatform(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(data, "preferences.json")));
SetPlatform(typeof(FileSystem), "SetCurrent", new HostFileSystem(data));
SetPlatform(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
SetPlatform(typeof(DeviceInfo), "SetCurrent", new PhoneDevice());
SetPlatform(typeof(AppInfo), "SetCurrent", appInfo);
SetPlatform(typeof(SemanticScreenReader), "SetDefault", new PrintingScreenReader(screen));
SetPlatform(typeof(Launcher), "SetDefault", new PrintingLauncher(screen));

var mauiApp = MauiProgram.CreateMauiApp();
var context = new MauiContext(new HostServices(mauiApp.Services, new AnimationManager(new LoopTicker(loop)), loop));
var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
app.Handler = new HostHandler(context);
var scrollViews = new HashSet<ScrollView>();
app.DescendantAdded += (_, e) =>
{
    // A platform ends a requested scroll; here it ends at once.
    if (e.Element is ScrollView scrollView && scrollViews.Add(scrollView))
        ((IScrollViewController)scrollView).ScrollToRequested += (_, request) =>
        {
            ((IScrollView)scrollView).VerticalOffset = request.ScrollY;
            ((IScrollView)scrollView).ScrollFinished();
        };
};
var window = (Window)((IApplication)app).CreateWindow(null);
window.Handler = new HostHandler(context);
var shell = (Shell)window.Page!;
((IShellContentController)shell.Items[0].Items[0].Items[0]).GetOrCreateContent();

// The intro: the gif plays, the overlay fades and hides.
loop.RunFor(20000, () => ContentService.isPreloaded && shell.CurrentPage is MainPage main
                         && !((VisualElement)main.FindByName("AnimationBackground")).IsVisible);
loop.RunFor(Settle);
var view = new Screen(screen);
view.Print(shell.CurrentPage, MopupService.Instance.PopupStack);

var commands = new System.Collections.Concurrent.BlockingCollection<string?>();
new Thread(() =>
{
    string? line;
    while ((line = Console.In.ReadLine()) != null) commands.Add(line);
    commands.Add(null);
}) { IsBackground = true }.Start();

while (true)
{
    string? line;
    while (!commands.TryTake(out line)) loop.RunFor(20);
    if (line == null) break;
    line = line.Trim();
    if (line.Length == 0) continue;
    screen.WriteLine();
    screen.WriteLine("> " + line);
    var verb = line.Split(' ')[0];
    var rest = line.Length > verb.Length ? line[(verb.Length + 1)..] : "";
    var page = (Page)MopupService.Instance.PopupStack.LastOrDefault() ?? shell.CurrentPage;
    try
    {
        switch (verb)
        {
            case "tap":
                view.Tap(rest, shell.CurrentPage, MopupService.Instance.PopupStack);
                break;
            case "type":
                var (name, text) = SplitName(rest);
                // Text is set in one step, with no Focused or Unfocused events, unlike typing on a
                // phone, where the input gets focus first.
                var input = (Element)page.FindByName(name) ?? throw new InvalidOperationException("no input named " + name);
                (input as InputView ?? Screen.Descendants(input).OfType<InputView>().First()).Text = text;
                break;
            case "slide":
                var (sliderName, position) = SplitName(rest);
                Slide((CustomSlider)page.FindByName(sliderName), double.Parse(position, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "scan":
                Screen.Descendants(page).OfType<CameraBarcodeReaderView>().First().OnCodesRead(rest);
                break;
            case "theme":
                appInfo.RequestedTheme = rest == "dark" ? AppTheme.Dark : AppTheme.Light;
                ((IApplication)app).ThemeChanged();
                break;
            case "wait":
                loop.RunFor(int.Parse(rest));
                break;
            default:
                screen.WriteLine("error: unknown command " + verb);
                continue;
        }
    }
    catch (Exception e)
    {
        screen.WriteLine("error: " + e.Message);
        continue;
    }
    loop.RunFor(Settle);
    view.Print(shell.CurrentPage, MopupService.Instance.PopupStack);
}
return 0;

static (string, string) SplitName(string rest)
{
    var space = rest.IndexOf(' ');
    return space < 0 ? (rest, "") : (rest[..space], rest[(space + 1)..]);
}

// What CustomSliderRenderer does when the thumb is dragged: the SeekBar keeps the position within
// its range, the renderer snaps it to Steps and reports it, or the ValueRange entry at it.
static void Slide(CustomSlider slider, double position)
{
    var snapped = Math.Round(Math.Clamp(position, (int)slider.Minimum, (int)slider.Maximum) / slider.Steps) * slider.Steps;
    slider.Value = snapped;
    if (slider.ValueRange.Count == 0)
        slider.SlideEvent?.Invoke(snapped);
    else if (snapped >= 0 && snapped < slider.ValueRange.Count)
        slider.SlideEvent?.Invoke(slider.ValueRange[(int)snapped]);
}

static void SetPlatform(Type type, string method, object implementation) =>
    type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
