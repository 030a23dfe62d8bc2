using System.Globalization;

namespace ZennoRa.Services.Common.Parsers;

public class DecimalParser
{
    // Parse the numerical amounts depending on the location, allow dot and comma
    public static bool TryParseStringToDecimal(string input, out double result)
    {
        CultureInfo currentCulture = CultureInfo.CurrentCulture;
        string decimalSeparator = currentCulture.NumberFormat.CurrencyDecimalSeparator;

        // Manually change dots and commas, because on German PCs, dot is not interpreted as comma.
        string normalizedInput = input;
        if (decimalSeparator == ",")
        {
            // For example, "1.5" under a comma culture becomes "1,5" and parses as 1.5.
            normalizedInput = input.Replace('.', ',');
        }
        else if (decimalSeparator == ".")
        {
            normalizedInput = input.Replace(',', '.');
        }

        // Returns false when the number written is not convertible to a decimal value. Spaces
        // around it are allowed; a sign is not.
        return double.TryParse(normalizedInput,
            NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
            currentCulture, out result);
    }
}
