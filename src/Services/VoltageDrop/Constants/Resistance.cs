/*
 * Maps wire cross-section in mm² to conductor resistance for voltage-drop work, over the same
 * sixteen sizes as the reactance tables.
 */
namespace ZennoRa.Services.VoltageDrop.Constants;

/// <summary>
/// Values fall as the section grows, from 38.88 at 0.5 mm² to 0.117 at 185 mm².
/// </summary>
public class Resistance
{
    /// <summary>
    /// Key: wire cross-section (mm²)
    /// Value: Resistance
    /// </summary>
    public static readonly Dictionary<double, double> ResistanceDictionary = new() {
        { 0.5f, 38.88 },
        { 1f, 24.5 },
        { 1.5f, 15.7 },
        { 2.5f, 8.57 },
        { 4f, 5.33 },
        { 6f, 3.56 },
        { 10f, 2.12 },
        { 16f, 1.33 },
        { 25f, 0.842 },
        { 35f, 0.607 },
        { 50f, 0.448 },
        { 70f, 0.311 },
        { 95f, 0.225 },
        { 120f, 0.179 },
        { 150f, 0.145 },
        { 185f, 0.117 }
    };
}
