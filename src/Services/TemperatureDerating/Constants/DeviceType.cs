namespace ZennoRa.Services.TemperatureDerating.Constants;

/// <summary>
/// Supported device types for temperature-dependent derating
/// </summary>
public enum DeviceType
{
    /// <summary>
    /// Implicitly 0, so an unset DeviceType value defaults to Charger.
    /// </summary>
    Charger,
    Inverter
}
