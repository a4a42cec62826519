using System;
using System.Globalization;

/// <summary>
/// Text forms of numbers as the game shows them.
/// </summary>
public static class Utils
{
    static readonly string[] SUFFIXES = { "", "K", "M", "B", "T" };

    /// <summary>
    /// Whole numbers below 1000 as they are; larger ones in thousands steps with up to two decimals
    /// (cut, not rounded) and a suffix: K, M, B, T, then aa, ab ... zz. 1234567 gives "1.23M".
    /// </summary>
    public static string ParseNumber(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return "0";

        double abs = Math.Abs(value);
        if (abs < 1000)
            return Math.Floor(value).ToString(CultureInfo.InvariantCulture);

        int group = (int)Math.Floor(Math.Log10(abs) / 3);
        double shown = Math.Floor(value / Math.Pow(1000, group) * 100) / 100;
        // Floating point can give 1000 for a value just under the next step.
        if (Math.Abs(shown) >= 1000)
        {
            group++;
            shown = Math.Floor(shown / 10) / 100;
        }

        string suffix;
        if (group < SUFFIXES.Length)
        {
            suffix = SUFFIXES[group];
        }
        else
        {
            int n = group - SUFFIXES.Length;
            suffix = string.Empty + (char)('a' + n / 26 % 26) + (char)('a' + n % 26);
        }
        return shown.ToString("0.##", CultureInfo.InvariantCulture) + suffix;
    }

    /// <summary>
    /// Seconds as a clock: "mm:ss", or "h:mm:ss" from one hour. Negative values show as 00:00.
    /// </summary>
    public static string FloatToTime(float seconds)
    {
        int total = Math.Max(0, (int)Math.Ceiling(seconds));
        int hours = total / 3600;
        int minutes = total / 60 % 60;
        int secs = total % 60;

        if (hours > 0)
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
        return string.Format("{0:00}:{1:00}", minutes, secs);
    }
}
