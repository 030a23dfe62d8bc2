namespace ZennoRa.Services.TemperatureDerating.Constants;

/// <summary>
/// The Type of each TemperatureDeratingMenuItem, in the order of the menu.
/// </summary>
public static class TemperatureDeratingMenuItemType
{
    public const int ChargerInverter = 0;
    public const int DedicatedInverters = 1;
    public const int ShoreCurrentChargers = 2;
}
