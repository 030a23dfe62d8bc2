/*
 * Settings screen that lets the user pick a light, dark or automatic theme and check for and apply
 * content updates. OnAppearing fills the theme toggle, then runs InitializeTheme and
 * InitializeUpdate at once if ContentService is ready, or hooks them to its events; OnDisappearing
 * unhooks them. InitializeUpdate loads the latest stored update record, asking the API for one if
 * the database has none, and then CheckVersions compares it with the backend version to enable the
 * Update button. OnRefreshButton and SetUpdateStatus share the cached update record and the
 * _status field, which drive button text, popups and the last-update label.
 */
using CommunityToolkit.Maui.Views;
using ZennoRa.Components;
using ZennoRa.Services.Api;
using ZennoRa.Services.Api.Models;
using ZennoRa.Services.Content;
using ZennoRa.Services.Database;
using ZennoRa.Services.Database.Models;
using ZennoRa.Services.Theme;

namespace ZennoRa.Pages;

public partial class SettingsPage : ContentPage
{
    /// <summary>
    /// Unspecified is the value shown as the "Auto" option.
    /// </summary>
    public AppTheme CurrentTheme;
    
    public SettingsPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
    }

    /// <summary>
    /// Cached latest update record; it survives later appearances, so InitializeUpdate skips the
    /// database and API lookups once it is set.
    /// </summary>
    private Services.Database.Models.Update? update = null;

    /// <summary>
    /// Preselects the toggle that matches the saved theme. Its names must match the options set in
    /// OnAppearing.
    /// </summary>
    public async void InitializeTheme()
    {
        CurrentTheme = await ThemeService.LoadTheme();
        if (CurrentTheme == AppTheme.Unspecified)
        {
            ThemeToggles.Select("Auto");
        } else
        {
            ThemeToggles.Select(CurrentTheme.ToString());
        }
        
        // Assigned, not added, so appearing again does not stack another handler.
        ThemeToggles.onSelect = toggle =>
        {
            switch (toggle)
            {
                case "Light":
                    ThemeService.ApplyTheme(AppTheme.Light);
                    break;
                case "Dark":
                    ThemeService.ApplyTheme(AppTheme.Dark);
                    break;
                // "Auto" and any other option land here and apply Unspecified, the value that
                // InitializeTheme maps back to "Auto".
                default:
                    ThemeService.ApplyTheme(AppTheme.Unspecified);
                    break;
            }
        };
    }

    /// <summary>
    /// The button stays disabled until CheckVersions decides whether a newer version exists.
    /// </summary>
    private async void InitializeUpdate()
    {
        UpdateButton.IsEnabled = false;
        StatusLabel.Text = "Checking updates...";
        // On a first run update is still null, so this only records the status and changes no UI.
        SetUpdateStatus(UpdateStatus.Initial);

        if (update == null)
        {
            var database = AppDatabase.Instance;
            update = await database.LastUpdate();
            if (update == null)
            {
                var apiService = new ApiService();
                await apiService.UpdateInfo(false);
                update = await database.LastUpdate();
            }
            // Now that a record may exist, this applies the Initial layout and writes the
            // last-update time. The label is set again afterwards because Initial clears it.
            SetUpdateStatus(UpdateStatus.Initial);
            StatusLabel.Text = "Checking for Updates...";
        }

        if (update != null)
        {
            AppVersionLabel.Text = "Content version: " + update.Version;
        }

        CheckVersions();
    }

    protected override async void OnAppearing()
    {
        // These strings must match the cases in the onSelect switch.
        ThemeToggles.ToggleOptions = new List<string> { "Light", "Dark", "Auto" };
        
        var isContentDone = ContentService.isReady;
        if (!isContentDone)
        {
            // The database may be up already while the content still loads.
            if (ContentService.isDbReady) InitializeTheme();
            else ContentService.onDatabaseInitiated += InitializeTheme;
            ContentService.onContentLoaded += InitializeUpdate;
        }
        else
        {
            InitializeTheme();
            InitializeUpdate();
        }
        
        Header.OnContentPageAppeared();
    }

    protected override void OnDisappearing()
    {
        // OnAppearing subscribes again while content is still not ready.
        ContentService.onDatabaseInitiated -= InitializeTheme;
        ContentService.onContentLoaded -= InitializeUpdate;
        // Closes any status popups this page pushed; the call is not awaited.
        Mopups.Services.MopupService.Instance.PopAllAsync();
    }

    /// <summary>
    /// Taps are ignored while the button is disabled or a refresh is running.
    /// </summary>
    private async void OnRefreshButton(object sender, EventArgs e)
    {
        if (!UpdateButton.IsEnabled)
        {
            return;
        }

        if (_status == UpdateStatus.Loading)
        {
            return;
        }
        
        // Setting Loading before the network call makes a second tap return early. _status is set
        // even when no record exists yet.
        SetUpdateStatus(UpdateStatus.Loading);

        try
        {
            var apiService = new ApiService();
            await apiService.UpdateInfo(false);
            update = await AppDatabase.Instance.LastUpdate();
            AppVersionLabel.Text = "Content version: " + update.Version;
            SetUpdateStatus(UpdateStatus.Updated);
        }
        catch (Exception)
        {
            SetUpdateStatus(UpdateStatus.ConnectionError);
        }
    }

    /// <summary>
    /// A null response means the backend could not be reached: an error popup appears and the
    /// button stays disabled. Otherwise the button is enabled only when the versions differ; for
    /// example, backend "5" against stored "4" shows "Update available: 5".
    /// </summary>
    public async void CheckVersions()
    {
        UpdateButton.IsEnabled = false;

        var apiService = new ApiService();
        VersionResponse? backendVersion = await apiService.FetchVersion();
        if (backendVersion == null)
        {
            StatusUpdatePopup popup = new StatusUpdatePopup("Unable to check updates.\nPlease try again", StatusUpdatePopup.StatusState.Error);
            Mopups.Services.MopupService.Instance.PushAsync(popup);
            StatusLabel.Text = "Unable to check updates\nPlease try again";
            UpdateButton.IsEnabled = false;
        }
        else
        {
            StatusIcon.Source = ImageSource.FromFile("icon_info_grey.png");
            StatusLabel.TextColor = ContentService.GetResource<Color>("TextSecondary");

            UpdateButton.IsEnabled = backendVersion.ApiVersion != update.Version;
            if (backendVersion.ApiVersion != update.Version)
            {
                StatusLabel.Text = "Update available: " + backendVersion.ApiVersion;
            }
            else
            {
                StatusLabel.Text = "Up to date";
            }
        }
    }

    /// <summary>
    /// The last status passed to SetUpdateStatus, which OnRefreshButton reads.
    /// </summary>
    private UpdateStatus _status;
    
    /// <summary>
    /// The status is stored first. The UI changes only when a record with a Time exists.
    /// </summary>
    private async void SetUpdateStatus(UpdateStatus status)
    {
        _status = status;

        if (update == null)
        {
            return;
        }
        DateTime? date = update.Time;
        if (!date.HasValue)
        {
            return;
        }
        
        switch (status)
        {
            case UpdateStatus.Initial:
                StatusLabel.Text = "";
                UpdateButton.Text = "Update";
                break;
            case UpdateStatus.Loading:
                UpdateButton.Text = "Loading...";
                break;
            case UpdateStatus.Updated:
                UpdateButton.Text = "Update";
                StatusUpdatePopup popupSuccess = new StatusUpdatePopup("Data is updated successfully", StatusUpdatePopup.StatusState.Success);
                Mopups.Services.MopupService.Instance.PushAsync(popupSuccess);
                // Checks the versions again, so the button turns off once they match.
                CheckVersions();
                break;
            case UpdateStatus.ConnectionError:
                UpdateButton.Text = "Update";
                StatusUpdatePopup popupError = new StatusUpdatePopup("Make sure you're online, couldn't load the data", StatusUpdatePopup.StatusState.Error);
                Mopups.Services.MopupService.Instance.PushAsync(popupError);
                CheckVersions();
                break;
        }
        // This runs for every status once a time exists.
        UpdateLabel.Text = "Last update: " + FormatDateTime(date.Value);
    }

    /// <summary>
    /// The date is treated as UTC; a Local-kind value makes ConvertTimeFromUtc throw. The output
    /// pattern is "dd:MM:yyyy, HH:mm" in 24-hour local time.
    /// </summary>
    private string FormatDateTime(DateTime date)
    {
        var timeZone = TimeZoneInfo.Local;
        var adjustedDate = TimeZoneInfo.ConvertTimeFromUtc(date, timeZone);

        var dateFormat = "dd:MM:yyyy";
        var formattedDate = adjustedDate.ToString(dateFormat);
        var formattedTime = adjustedDate.ToString("HH:mm");

        var formattedDateTime = $"{formattedDate}, {formattedTime}";
        return formattedDateTime;
    }

    private enum UpdateStatus
    {
        Initial = 0,
        Loading = 1,
        Updated = 2,
        ConnectionError = 3,
    }
}
