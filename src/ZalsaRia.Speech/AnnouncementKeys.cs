using System.Globalization;

namespace ZalsaRia.Speech;

/// <summary>
/// Reads the cache keys <see cref="AnnouncementPhrase.CacheKey"/> writes
/// back into the amount and the options they were made with.
/// </summary>
public static class AnnouncementKeys
{
    /// <summary>False for a key that is malformed <i>or</i> does not round-trip.</summary>
    public static bool TryParse(string key, out decimal amount, out VerbalizerOptions options)
    {
        // The outputs are set first, so a false return leaves a zero amount and default options.
        amount = default;
        options = VerbalizerOptions.Default;
        var parts = key?.Split('|');
        // A key has exactly four '|'-separated parts; a null key yields null parts and fails here.
        if (parts is not [var tag, var mode, var cents, var raw]
            || raw.Length > 20) return false;

        var lang = tag switch
        {
            "es-AR" => AnnouncementLanguage.Es,
            "zh-CN" => AnnouncementLanguage.Zh,
            "ko-KR" => AnnouncementLanguage.Ko,
            _ => (AnnouncementLanguage?)null
        };
        // The string comparisons reject other casings and the numeric forms that Enum.TryParse
        // accepts.
        if (lang is null
            || !Enum.TryParse<AnnouncementMode>(mode, ignoreCase: true, out var m)
            || !Enum.IsDefined(m) || mode != m.ToString().ToLowerInvariant()
            || !Enum.TryParse<CentsMode>(cents, out var c) // case-sensitive; ordinal parsing would also take an int
            || !Enum.IsDefined(c) || cents != c.ToString()
            || !decimal.TryParse(raw, NumberStyles.AllowDecimalPoint,
                                 CultureInfo.InvariantCulture, out amount))
            return false;

        // Capitalize is not in the key, so true is assumed.
        options = new VerbalizerOptions(c, true, m, lang.Value);
        // Round trip: only amounts this pipeline generated may become paths.
        return AnnouncementPhrase.TryCreate(amount, "ARS", options, out var phrase)
               && phrase.CacheKey == key;
    }
}
