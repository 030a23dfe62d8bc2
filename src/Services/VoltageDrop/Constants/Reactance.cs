/*
 * Lookup tables giving conductor reactance by wire cross-section in mm², one table for DC and one
 * for AC.
 */
namespace ZennoRa.Services.VoltageDrop.Constants;

/// <summary>
/// Both tables share the sixteen sizes from 0.5 to 185; the float literals are exact for these
/// halves and whole numbers, so a double key such as 2.5 matches. Every DC value is zero, while AC
/// values fall from 0.195 to 0.0999 as the section grows.
/// </summary>
public class Reactance
{
    /// <summary>
    /// Key: wire cross-section (mm²)
    /// Value: Reactance
    /// </summary>
    public static readonly Dictionary<double, double> ReactanceDCDictionary = new() {
        { 0.5, 0f },
        { 1f, 0f },
        { 1.5f, 0f },
        { 2.5f, 0f },
        { 4f, 0f },
        { 6f, 0f },
        { 10f, 0f },
        { 16f, 0f },
        { 25f, 0f },
        { 35f, 0f },
        { 50f, 0f },
        { 70f, 0f },
        { 95f, 0f },
        { 120f, 0f },
        { 150f, 0f },
        { 185f, 0f }
    };

    /// <summary>
    /// Key: wire cross-section (mm²)
    /// Value: Reactance
    /// </summary>
    public static readonly Dictionary<double, double> ReactanceACDictionary = new() {
        { 0.5f, 0.195 },
        { 1f, 0.176 },
        { 1.5f, 0.165 },
        { 2.5f, 0.155 },
        { 4f, 0.147 },
        { 6f, 0.139 },
        { 10f, 0.127 },
        { 16f, 0.12 },
        { 25f, 0.116 },
        { 35f, 0.111 },
        { 50f, 0.109 },
        { 70f, 0.105 },
        { 95f, 0.104 },
        { 120f, 0.101 },
        { 150f, 0.101 },
        { 185f, 0.0999 }
    };
}
