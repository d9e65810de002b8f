namespace ZalsaRia.Speech;

/// <summary>
/// The day's closing ("cierre de caja") as an announcement phrase: how many
/// payments came in today, never the amount. Spoken in Spanish only.
/// </summary>
public static class ClosingPhrase
{
    public const string Kind = "cobros";

    /// <summary>The Spanish Standard pack holds a clip for every count up to this one.</summary>
    public const int PackMaxCount = 100;

    /// <summary>False in a language without a spoken closing, and for a negative count.</summary>
    public static bool TryCreate(int count, AnnouncementLanguage language, out AnnouncementPhrase phrase)
    {
        phrase = null!;
        // Counts have no upper limit here; only the pack stops at PackMaxCount.
        if (language != AnnouncementLanguage.Es || count < 0) return false;
        var text = count switch
        {
            0 => "Cierre de caja. Hoy no entraron cobros.",
            1 => "Cierre de caja. Hoy entró un cobro.",
            _ => $"Cierre de caja. Hoy entraron {SpanishAmountVerbalizer.Number(count)} cobros.",
        };
        // Key shape is "es-AR|cierre|cobros|N". IsClosingKey and the pack clip name depend on this
        // order.
        phrase = new AnnouncementPhrase(text, string.Join('|',
            AnnouncementLanguages.Tag(language), AnnouncementMode.Cierre.ToString().ToLowerInvariant(), Kind, count));
        return true;
    }

    /// <summary>
    /// Any language tag passes in the first part.
    /// </summary>
    public static bool IsClosingKey(string? cacheKey)
        => cacheKey?.Split('|') is [_, "cierre", Kind, _];

    /// <summary>The closings the Spanish Standard pack holds: 0 to <see cref="PackMaxCount"/>.</summary>
    public static IEnumerable<AnnouncementPhrase> PackPhrases()
    {
        // Inclusive, so this yields 101 phrases.
        for (var count = 0; count <= PackMaxCount; count++)
        {
            if (TryCreate(count, AnnouncementLanguage.Es, out var phrase)) yield return phrase;
        }
    }
}
