/*
 * Keeps one theme resource dictionary merged into the application resources, chosen from a user
 * preference stored as an integer. Mount reads the preference, applies it, then subscribes to
 * system theme changes. ApplyTheme swaps the dictionary and writes the choice back, while
 * OnThemeChanged follows the system only when the preference is Auto. LoadTheme and SaveTheme
 * translate between Models.Theme and AppTheme, with Auto mapping to Unspecified.
 */
using ZennoRa.Services.Theme.Models;
using ZennoRa.Resources.Styles.Themes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Sentry;

namespace ZennoRa.Services.Theme
{
    public class ThemeService
    {
        public const string ThemeKey = "AppTheme";
        /// <summary>
        /// Remembers the dictionary currently merged so each swap removes exactly that one before
        /// adding the next, keeping dictionaries from piling up in MergedDictionaries.
        /// </summary>
        private static ResourceDictionary? _currentThemeDictionary;

        public static async Task Mount()
        {
            Console.WriteLine("Mounting theme...");
            var theme = await LoadTheme();
            ApplyTheme(theme);

            // Subscribing after the first apply means the handler reacts only to later system
            // changes.
            Microsoft.Maui.Controls.Application.Current!.RequestedThemeChanged += OnThemeChanged;
        }

        /// <summary>
        /// Reloads the stored preference on every system change rather than caching it.
        /// </summary>
        public static async void OnThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            AppTheme theme = await LoadTheme();

            // An explicit Light or Dark preference ignores system changes; only Auto follows the
            // newly requested system theme.
            if (theme == AppTheme.Unspecified)
            {
                // Remove the current theme
                if (_currentThemeDictionary != null)
                    Microsoft.Maui.Controls.Application.Current!.Resources.MergedDictionaries.Remove(_currentThemeDictionary);

                // Determine and switch to the new system theme
                if (e.RequestedTheme == AppTheme.Dark)
                {
                    _currentThemeDictionary = new DarkTheme();
                }
                else if (e.RequestedTheme == AppTheme.Light)
                {
                    _currentThemeDictionary = new LightTheme();
                }

                // Add the new system theme to the application resources
                Microsoft.Maui.Controls.Application.Current!.Resources.MergedDictionaries.Add(_currentThemeDictionary);
            }
        }

        public static async void ApplyTheme(AppTheme theme)
        {

            // Removal comes first so the old dictionary is gone before the replacement is added.
            if (_currentThemeDictionary != null)
                Microsoft.Maui.Controls.Application.Current!.Resources.MergedDictionaries.Remove(_currentThemeDictionary);


            switch (theme)
            {
                case AppTheme.Dark:
                    _currentThemeDictionary = new DarkTheme();
                    break;
                case AppTheme.Light:
                    _currentThemeDictionary = new LightTheme();
                    break;
                // Example: a stored Auto loads as Unspecified, so with the system in Dark mode the
                // DarkTheme dictionary is chosen.
                case AppTheme.Unspecified:
                    switch (Microsoft.Maui.Controls.Application.Current!.RequestedTheme)
                    {
                        case AppTheme.Dark:
                            _currentThemeDictionary = new DarkTheme();
                            break;

                        case AppTheme.Light:
                            _currentThemeDictionary = new LightTheme();
                            break;
                    }
                    break;
            }

            Microsoft.Maui.Controls.Application.Current!.Resources.MergedDictionaries.Add(_currentThemeDictionary);
            // Runs after the dictionary is added, so the choice persists; Unspecified is stored as
            // Auto.
            await SaveTheme(theme);
        }

        /// <summary>
        /// Returns Light or Dark for an explicit preference and Unspecified for Auto or nothing
        /// stored.
        /// </summary>
        public static async Task<AppTheme> LoadTheme()
        {
            AppTheme currentTheme = AppTheme.Unspecified;

            // Auto when nothing has been stored yet.
            int theme = (int)Models.Theme.Auto;
            try
            {
                // If reading throws, theme keeps the Auto default, and the catch rewrites the key
                // as Auto without awaiting so later loads read a valid integer.
                theme = Preferences.Get(ThemeKey, theme);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                Console.WriteLine("Theme preference is corrupted");
                _ = SaveTheme(AppTheme.Unspecified);
            }

            // An integer matching no case leaves currentTheme as Unspecified, the same result as
            // Auto.
            switch ((Models.Theme)theme)
            {
                case Models.Theme.Light:
                    currentTheme = AppTheme.Light;
                    break;
                case Models.Theme.Dark:
                    currentTheme = AppTheme.Dark;
                    break;
                case Models.Theme.Auto:
                    currentTheme = AppTheme.Unspecified;
                    break;
            }
            return currentTheme;
        }

        public static async Task SaveTheme(AppTheme newTheme)
        {
            // Any AppTheme outside the three cases is saved as Auto.
            Models.Theme userTheme = Models.Theme.Auto;

            switch (newTheme)
            {
                case AppTheme.Light:
                    userTheme = Models.Theme.Light;
                    break;
                case AppTheme.Dark:
                    userTheme = Models.Theme.Dark;
                    break;
                case AppTheme.Unspecified:
                    userTheme = Models.Theme.Auto;
                    break;
            }
            // Convert the enum to an integer before saving to preferences
            Preferences.Set(ThemeKey, (int)userTheme);
        }
    }
}
