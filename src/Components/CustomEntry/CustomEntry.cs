namespace ZennoRa.Components.CustomEntry;

/// <summary>
/// A number input; on Android CustomEntryHandler strips its native border.
/// </summary>
public class CustomEntry : Entry
{
    public CustomEntry()
    {
        Keyboard = Keyboard.Numeric;
    }
}
