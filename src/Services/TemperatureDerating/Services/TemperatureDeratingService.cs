/*
 * Converts power ratings to and from their derated values at a given temperature. It uses fixed
 * tables that map a temperature key to a multiplying factor. Each method looks up the factor by
 * exact key, multiplies or divides, and rounds the result to a whole number.
 * CalculateDeratedValuesRange applies one factor to a whole list and returns both a VA list and a
 * W list.
 */
namespace ZennoRa.Services.TemperatureDerating.Services
{
    public class TemperatureDeratingService
    {
        /// <summary>
        /// Keys run in steps of 5. The 0.0 factor at the highest key gives a derated value of 0.
        /// </summary>
        public static readonly Dictionary<int, decimal> InvertersDeratingPercentage = new()
        {
            { 25, 1.0m }, { 30, 0.96m }, { 35, 0.93m }, { 40, 0.90m }, { 45, 0.855m },
            { 50, 0.82m }, { 55, 0.78m }, { 60, 0.75m }, { 65, 0.69m }, { 70, 0.0m }
        };

        public static readonly Dictionary<int, decimal> DedicatedChargersDeratingPercentage = new()
        {
            { 40, 1.0m }, { 45, 0.88m }, { 50, 0.77m }, { 55, 0.61m }, { 60, 0.45m }, { 65, 0.0m }
        };

        public static readonly Dictionary<int, decimal> ChargersDeratingPercentage = new()
        {
            { 25, 1.0m }, { 30, 0.95m }, { 35, 0.88m }, { 40, 0.8m }, { 45, 0.71m },
            { 50, 0.62m }, { 55, 0.49m }, { 60, 0.36m }, { 65, 0.0m }
        };

        public static readonly List<double> DeratedPowerInvertersChargersRangeValues = new()
        {
            500, 800, 1200, 1600, 2000, 3000, 5000, 8000, 10000, 15000
        };

        public static readonly List<double> DeratedPowerDedicatedInvertersRangeValues = new()
        {
            250, 375, 500, 800, 1200, 1600, 3000, 5000
        };

        public static double CalculateDeratedValue(int temperature, double ratedValue, Dictionary<int, decimal> dictionary)
        {
            // Only listed keys work: a temperature such as 27 throws KeyNotFoundException, and
            // nothing is interpolated. Example: 2000 at 40 with the inverter table gives 2000 ×
            // 0.90 = 1800.
            decimal deratingFactor = dictionary[temperature];
            return Math.Round(ratedValue * (double)deratingFactor);
        }

        public static double CalculateRatedValue(int temperature, double deratedValue, Dictionary<int, decimal> dictionary)
        {
            decimal deratingFactor = dictionary[temperature];
            // Inverse of CalculateDeratedValue: 1800 at 40 gives 1800 / 0.90 = 2000. A 0.0 factor
            // divides by zero and returns infinity, or NaN when the derated value is 0.
            return Math.Round(deratedValue / (double)deratingFactor);
        }

        public static Dictionary<string, List<double>> CalculateDeratedValuesRange(int temperature, List<double> ratedValuesRange, Dictionary<int, decimal> dictionary)
        {
            decimal deratingFactor = dictionary[temperature];
            List<double> resultVA = new();
            List<double> resultW = new();

            foreach (var ratedValue in ratedValuesRange)
            {
                double deratedValue = Math.Round(ratedValue * (double)deratingFactor);
                resultVA.Add(deratedValue);
            }

            foreach (var ratedValue in ratedValuesRange)
            {
                // The 0.8 is applied before rounding, so W is not derived from the rounded VA
                // value. Example: 1200 at 45 with the inverter table gives 1026 VA and 821 W.
                double deratedValue = Math.Round(ratedValue * (double)deratingFactor * 0.8);
                resultW.Add(deratedValue);
            }

            // Both lists keep the input order and length, and an empty input gives two empty
            // lists.
            var combinedResult = new Dictionary<string, List<double>>
            {
                { "VA", resultVA },
                { "W", resultW }
            };

            return combinedResult;
        }

    }
}
