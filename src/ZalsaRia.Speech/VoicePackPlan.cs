namespace ZalsaRia.Speech;

/// <summary>
/// What a voice pack holds: every amount from 1 to 1000, then steps of 10
/// up to a hundred thousand and steps of 100 up to a million.
/// </summary>
public static class VoicePackPlan
{
    /// <summary>A few representative amounts.</summary>
    public static IReadOnlyList<decimal> SampleAmounts { get; } =
        [18_750m, 1m, 21m, 1500m, 245_900m, 1_000_000m];

    /// <summary>Every amount in the plan, in grid order.</summary>
    public static IEnumerable<decimal> DefaultAmounts()
    {
        // 1000 amounts from 1 to 1000.
        for (var n = 1; n <= 1000; n++) yield return n;
        // 9900 amounts from 1010 to 100000.
        for (var n = 1010; n <= 100_000; n += 10) yield return n;
        // 9000 amounts from 100100 to 1000000, so the grid holds 19900 in all.
        for (var n = 100_100; n <= 1_000_000; n += 100) yield return n;
    }

    /// <summary>
    /// The phrases for the given amounts in the pack's language and mode —
    /// every amount the verbalizer can say.
    /// </summary>
    public static IEnumerable<AnnouncementPhrase> Phrases(IEnumerable<decimal> amounts,
        AnnouncementLanguage language, AnnouncementMode mode)
    {
        // Cents spoken and capitalized, whatever the pack.
        var options = new VerbalizerOptions(CentsMode.Spoken, true, mode, language);
        foreach (var amount in amounts)
            if (AnnouncementPhrase.TryCreate(amount, "ARS", options, out var phrase)) yield return phrase;
    }

    /// <summary>The pack's directory name on the server and on the device.</summary>
    public static string PackName(AnnouncementLanguage language, AnnouncementMode mode)
        => AnnouncementLanguages.Tag(language) + "-" + mode.ToString().ToLowerInvariant();

    /// <summary>
    /// The device clip a pack phrase lives under: closings get a "cierre-"
    /// prefix, amounts use the last key part without its dot.
    /// </summary>
    public static string ClipFile(AnnouncementPhrase phrase)
        => ClosingPhrase.IsClosingKey(phrase.CacheKey)
            ? "clips/cierre-" + phrase.CacheKey.Split('|')[^1] + ".mp3"
            : "clips/" + phrase.CacheKey.Split('|')[^1].Replace(".", "", StringComparison.Ordinal) + ".mp3";

    /// <summary>
    /// The pack's phrases: the amount grid, plus the closings for the
    /// Spanish Standard pack.
    /// </summary>
    public static IEnumerable<AnnouncementPhrase> PackPhrases(
        AnnouncementLanguage language, AnnouncementMode mode)
    {
        var grid = Phrases(DefaultAmounts(), language, mode);
        // Only the Spanish Standard pack adds the 101 closings, for 20001 phrases in all.
        var closings = language == AnnouncementLanguage.Es && mode == AnnouncementMode.Standard
            ? ClosingPhrase.PackPhrases()
            : [];
        return grid.Concat(closings);
    }
}

/// <summary>A pack as fetched and served: what index.json carries.</summary>
/// <param name="Clips">Device clip name → file name inside the pack folder.</param>
public sealed record VoicePackIndex(
    int Format,
    string Language,
    string Mode,
    string Voice,
    string ContentType,
    Dictionary<string, string> Clips);
