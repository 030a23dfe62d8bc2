/*
 * Android application entry point that builds the MAUI app by delegating to
 * MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.Runtime;
using Microsoft.Maui.Hosting;

namespace ZennoRa;

[Application]
public class MainApplication : MauiApplication
{
    /// <summary>
    /// Android uses this constructor to create the managed instance.
    /// </summary>
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
