/*
 * Loads the XAML and sets an AppShell as the main page, then initializes content and mounts the
 * theme, in that order.
 */
using ZennoRa.Services.Content;
using ZennoRa.Services.Theme;

namespace ZennoRa
{
    public partial class App : Application
    {

        public App()
        {
            InitializeComponent();
            MainPage = new AppShell();

            ContentService.Initialize();

            ThemeService.Mount();
        }
    }
}
