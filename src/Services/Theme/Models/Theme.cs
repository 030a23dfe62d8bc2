namespace ZennoRa.Services.Theme.Models;

/// <summary>
/// Available theme modes
/// </summary>
public enum Theme
{
    /// <summary>
    /// Implicitly 0, so default(Theme) is Light; reordering changes numeric values.
    /// </summary>
    Light,
    Dark,
    Auto  // Follow system theme
}
