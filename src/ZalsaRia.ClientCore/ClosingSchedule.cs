namespace ZalsaRia.ClientCore;

/// <summary>Whether the daily end-of-day summary is due. Transfers until this time
/// roll into the next business day; later that one is summarised adds "pending after".</summary>
public static class ClosingSchedule
{
    /// <summary>
    /// Summaries are due from 21:00 unless another time is configured.
    /// </summary>
    public static readonly TimeOnly DefaultTime = new(21, 0);
    /// <summary>
    /// Due from "at" inclusive to "at" plus one hour exclusive; at 21:00 that means 21:00 to
    /// 21:59:59. The window never wraps past midnight, so a time of 23:30 is due only until 23:59.
    /// </summary>
    public static readonly TimeSpan Window = TimeSpan.FromHours(1);

    /// <summary>Due once at ≥ <paramref name="at"/>, within <see cref="Window"/>, at most once per day.</summary>
    public static bool IsDue(bool enabled, TimeOnly at, DateTime now, DateOnly? lastRun)
        => enabled && DateOnly.FromDateTime(now) != lastRun
        && TimeOnly.FromDateTime(now) is var t && t >= at
        && t.ToTimeSpan() < at.ToTimeSpan() + Window;

    /// <summary>Parses the configured time; falls back to the default on bad input.</summary>
    public static TimeOnly Parse(string? text)
        => TimeOnly.TryParseExact(text, "HH:mm", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var t) ? t : DefaultTime;

    /// <summary>
    /// Uses the same "HH:mm" invariant pattern as Parse, so formatted values parse back unchanged.
    /// </summary>
    public static string Format(TimeOnly t) => t.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Half-hourly choices from noon on for the settings dialog.</summary>
    public static IReadOnlyList<TimeOnly> Choices { get; } =
        Enumerable.Range(24, 24).Select(i => new TimeOnly(i / 2, i % 2 * 30)).ToList();
}

/// <summary>Totals for one day's pending transfers — the client without the data falls back to the count.</summary>
public sealed record ClosingSummary(DateOnly Day, TimeOnly Until, int Count, decimal Total);
