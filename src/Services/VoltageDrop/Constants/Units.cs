/*
 * Expands one-letter unit keys into full English unit names.
 */
namespace ZennoRa.Services.VoltageDrop.Constants
{
    public static class Units
    {
        private static readonly Dictionary<string, string> FullUnits = new()
        {
            {"M", "Meters" },
            {"A", "Amperes" },
            {"V", "Volts" }
        };

        /// <summary>
        /// Blank input yields an empty string; unknown keys return unchanged, and matching is
        /// case-sensitive, so "m" stays "m".
        /// </summary>
        public static string GetFullUnit(string unitKey)
        {
            if (string.IsNullOrWhiteSpace(unitKey))
                return string.Empty;

            return FullUnits.TryGetValue(unitKey, out var fullUnit) ? fullUnit : unitKey;
        }
    }
}
