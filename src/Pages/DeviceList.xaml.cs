/*
 * Lists the devices stored in the app database as tappable panels and keeps a short, persisted
 * list of recently tapped devices above them. When the page appears, it builds the lists straight
 * away if the database is ready, or waits for the database-ready event. A tap moves that device's
 * id to the front of the recent list, redraws and saves that list, then opens the LED codes page
 * for the device. Recent ids are stored in preferences as JSON and must be read back after the
 * devices load, because each id is matched against the loaded devices.
 */
using System.Collections.ObjectModel;
using Json;
using ZennoRa.Components;
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;
using ZennoRa.Services.Content;
using ZennoRa.Services.Database;
using ZennoRa.Services.LedCodes.Events;

namespace ZennoRa.Pages
{
    public partial class DeviceList : ContentPage
    {
        public ObservableCollection<Device> Devices { get; } = new ObservableCollection<Device>();

        /// <summary>
        /// Recent device ids, newest first, held as doubles because that is the element type they
        /// are cast to when read back from storage.
        /// </summary>
        private List<double> RecentDeviceList { get; set; } = new List<double>();
        const string RecentDevicesKey = "RecentDeviceListStorage";

        public DeviceList()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Header.OnContentPageAppeared();

            if (ContentService.isDbReady)
            {
                AssemblePage();
            }
            else
            {
                // AssemblePage runs later, once the database signals it is ready. OnDisappearing
                // removes the handler, so each appearance adds one.
                ContentService.onDatabaseInitiated += AssemblePage;
            }
        }

        protected override void OnDisappearing()
        {
            // Removing a handler that was never added has no effect, so this also holds when the
            // database was already ready on appearance.
            ContentService.onDatabaseInitiated -= AssemblePage;
            base.OnDisappearing();
        }
        public async void AssemblePage()
        {
            Console.WriteLine(" >>> AssemblePage " + ContentService.isDbReady.ToString());

            List<Device> devices = await AppDatabase.Instance.Devices.ToListAsync();

            // Cleared before refilling so that repeated appearances do not add duplicates.
            this.Devices.Clear();
            devices.ForEach((Device device) =>
            {
                if (device != null)
                {
                    this.Devices.Add(device);
                }
            });

            GenerateDevicesList();
            // Must run after the devices are filled in, since recent ids are resolved against
            // them.
            LoadRecentDevicesList();
        }


        private void GenerateDevicesList()
        {
            // Cleared first so that rebuilding on a later appearance does not stack panels.
            DevicesListLayout.Children.Clear();

            foreach (var device in Devices)
            {
                var devicePanel = new DevicePanel(device);

                // Register for tap event
                devicePanel.ProductItemTapped += DevicePanelTappedFunction;

                // Add to list
                DevicesListLayout.Children.Add(devicePanel);
            }

            DevicesLabel.Text = "Devices (" + Devices.Count.ToString() + ")";
            DevicesLabel.IsVisible = true;
        }

        /** On item tapped. Launch LED codes page. Set last tapped device at the top of the list. */
        private async void DevicePanelTappedFunction(object sender, ProductItemTappedEventArgs eventArgs)
        {
            // Track recently tapped devices
            Device selectedDevice = eventArgs.Device;
            // Example with the list [7, 3, 5]: tapping 5 finds it at index 2 and gives [5, 7, 3];
            // then tapping new id 9 gives [9, 5, 7, 3], trimmed to [9, 5, 7].
            bool existsBefore = RecentDeviceList.Any(id => id == selectedDevice.Id);
            bool wasFirst = false;
            if (existsBefore)
            {
                int index = RecentDeviceList.FindIndex(id => id == selectedDevice.Id);
                RecentDeviceList.RemoveAt(index);
                RecentDeviceList.Insert(0, selectedDevice.Id);
                // Tapping the device already at the front leaves the order unchanged, so the
                // redraw and save below are skipped.
                wasFirst = index == 0;
            }
            else
            {
                RecentDeviceList.Insert(0, selectedDevice.Id);
                if (RecentDeviceList.Count > 3)
                {
                    RecentDeviceList.RemoveAt(RecentDeviceList.Count - 1);
                }
            }

            if (!wasFirst)
            {
                GenerateRecentDevicesList();
                SaveRecentDevicesList();
            }

            // Navigation happens after the save, so the new order is stored before the page
            // changes.
            await NavigateToLedCodesPage(selectedDevice);
        }

        private async Task NavigateToLedCodesPage(Device device)
        {
            await Navigation.PushAsync(new DeviceLeds(device), false);
        }

        /** Generate list of recently tapped devices. */
        private void GenerateRecentDevicesList()
        {
            // The label is only ever shown here and is not hidden again when the list is empty.
            if (RecentDeviceList.Count > 0)
            {
                RecentLabel.IsVisible = true;
            }

            RecentDevicesListLayout.Children.Clear();

            // A saved id that no longer matches a loaded device is skipped, but kept in the list.
            foreach (var device in RecentDeviceList.Select(id => Devices.FirstOrDefault(device => device.Id == id)).Where(device => device != null))
            {
                DevicePanel devicePanel = new DevicePanel(device);
                devicePanel.ProductItemTapped += DevicePanelTappedFunction;
                RecentDevicesListLayout.Children.Add(devicePanel);
            }
        }

        /** Load list of recently tapped devices. */
        private void LoadRecentDevicesList()
        {
            try
            {
                // Load recent devices from preferences
                if (Preferences.ContainsKey(RecentDevicesKey))
                {
                    // The stored JSON wraps the id list in an object under the same key, matching
                    // what the save method writes.
                    var data = JsonParser.FromJson(Preferences.Get(RecentDevicesKey, string.Empty));
                    if (data == null) return;

                    data.TryGetValue(RecentDevicesKey, out object recentDevices);

                    // A missing or non-list entry, or any element that is not a boxed double,
                    // throws here. The catch below then keeps the previous list and skips the
                    // redraw.
                    RecentDeviceList = (recentDevices as List<object>).Cast<double>().ToList();
                }
                else
                {
                    RecentDeviceList = new List<double>();
                }

                GenerateRecentDevicesList();
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to load recent devices");
            }

        }


        /** Save list of recently tapped devices. */
        private void SaveRecentDevicesList()
        {
            // Save recent devices to device preferences
            var dictToSave = new Dictionary<string, object>() {
                { RecentDevicesKey, RecentDeviceList },
            };
            // The list goes inside a dictionary keyed by the preference key so that loading can
            // look it up by that key.
            var deviceData = JsonParser.ToJson(dictToSave);

            Preferences.Set(RecentDevicesKey, deviceData);
        }
    }
}
