/*
 * Holds a derating menu entry's display name and integer type, with an event-args class that hands
 * the tapped item to tap handlers.
 */
namespace ZennoRa.Services.TemperatureDerating;

public class TemperatureDeratingMenuItem
{
    public string Name { get; set; }

    /// <summary>
    /// Plain integer with no range check here.
    /// </summary>
    public int Type { get; set; }

    public class TemperatureDeratingMenuItemTappedEventArgs : EventArgs
    {
        public TemperatureDeratingMenuItem            Item { get; }

        public TemperatureDeratingMenuItemTappedEventArgs(TemperatureDeratingMenuItem item)
        {
            Item = item;
        }
    }

    public TemperatureDeratingMenuItem(string name, int type)
    {
        this.Name            = name;
        this.Type            = type;
    }
}
