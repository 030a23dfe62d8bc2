/*
 * Builds a menu page that lists three temperature derating categories. The constructor hides the
 * navigation bar, loads the XAML, then fills MenuItemsList with one view per entry. Each view's
 * tap event leads to a handler that pushes a TemperatureDerating page for the tapped item, without
 * animation.
 */
using CommunityToolkit.Maui.Behaviors;
using ZennoRa.Components;
using ZennoRa.Services.TemperatureDerating;
using ZennoRa.Services.TemperatureDerating.Constants;

namespace ZennoRa.Pages;

public partial class TemperatureDeratingMenu : ContentPage
{

    /// <summary>
    /// The list order is the display order, and each label is paired with the type that is handed
    /// to the next page.
    /// </summary>
    private List<TemperatureDeratingMenuItem> items = new List<TemperatureDeratingMenuItem>(){
		             new TemperatureDeratingMenuItem("Inverter / Chargers", TemperatureDeratingMenuItemType.ChargerInverter),
                     new TemperatureDeratingMenuItem("Inverters", TemperatureDeratingMenuItemType.DedicatedInverters),
                     new TemperatureDeratingMenuItem("Chargers", TemperatureDeratingMenuItemType.ShoreCurrentChargers)
		};

    private bool _isNavigating;

	public TemperatureDeratingMenu()
	{
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();

        // This must run after InitializeComponent, because MenuItemsList is created by the loaded
        // XAML.
        InitializeMenuItems();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This also runs when the user returns here from a pushed page, so Header is told on each
        // return.
        Header.OnContentPageAppeared();
    }

    #region private methods

    private void InitializeMenuItems()
    {
        // Clearing first keeps a repeated call from adding duplicate rows and duplicate handlers.
        MenuItemsList.Children.Clear();

        foreach(var item in items)
        {
            var view = new TemperatureDeratingMenuItemView(item);
            view.MenuItemTapped += OnMenuItemTapped;

            MenuItemsList.Children.Add(view);
        }
    }

    private async void OnMenuItemTapped(object sender, TemperatureDeratingMenuItem.TemperatureDeratingMenuItemTappedEventArgs eventArgs)
    {
        // A tap while a push is still running is ignored, so a fast double tap opens one page.
        if (_isNavigating) return;
        _isNavigating = true;
        await Navigation.PushAsync(new TemperatureDerating(eventArgs.Item), false);
        _isNavigating = false;
    }

    #endregion

}
