/*
 * Each language and kind pair maps to a fixed text, and Create turns it into a phrase whose cache
 * key joins the language tag, "standard", "connection" and a kind code with '|'. TryParseKey runs
 * that in reverse and succeeds only when rebuilding the phrase gives back the same key.
 * IsConnectionKey looks only at the third segment. LanguageOf finds the language from the key's
 * leading tag.
 */
namespace ZalsaRia.Speech;

/// <summary>The two connection notices: the link went down, and it came back.</summary>
public enum ConnectionNoticeKind { Lost, Restored }

/// <summary>
/// The connection-status notices as announcement phrases, keyed the same
/// way as the other phrases so they travel the same audio path.
/// </summary>
public static class ConnectionPhrase
{
    public const string Kind = "connection";

    /// <summary>What each clip says.</summary>
    public static readonly IReadOnlyDictionary<(AnnouncementLanguage Language, ConnectionNoticeKind Kind), string> Texts =
        new Dictionary<(AnnouncementLanguage, ConnectionNoticeKind), string>
        {
            [(AnnouncementLanguage.Es, ConnectionNoticeKind.Lost)] = "Se cortó la conexión.",
            [(AnnouncementLanguage.Es, ConnectionNoticeKind.Restored)] = "Conexión restablecida.",
            [(AnnouncementLanguage.Zh, ConnectionNoticeKind.Lost)] = "网络断开了。",
            [(AnnouncementLanguage.Zh, ConnectionNoticeKind.Restored)] = "网络已恢复。",
            [(AnnouncementLanguage.Ko, ConnectionNoticeKind.Lost)] = "연결이 끊겼습니다.",
            [(AnnouncementLanguage.Ko, ConnectionNoticeKind.Restored)] = "연결이 복구되었습니다.",
        };

    /// <summary>
    /// A pair that has no entry in Texts makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static AnnouncementPhrase Create(ConnectionNoticeKind kind, AnnouncementLanguage language)
        => new(Texts[(language, kind)], string.Join('|',
            AnnouncementLanguages.Tag(language), "standard", Kind, Code(kind)));

    /// <summary>Rebuild the phrase from its key.</summary>
    public static bool TryParseKey(string? key, out AnnouncementPhrase phrase)
    {
        phrase = null!;
        var parts = key?.Split('|');
        // The list pattern requires exactly four segments, with "standard" second and the Kind
        // constant third; a null key leaves parts null and also fails here.
        if (parts is not [var tag, "standard", Kind, var code]) return false;
        // The -1 fallback stands for an unmatched tag, so the IsDefined check below can tell it
        // apart from a real language.
        var language = AnnouncementLanguages.All.FirstOrDefault(l => AnnouncementLanguages.Tag(l) == tag,
            (AnnouncementLanguage)(-1));
        if (!Enum.IsDefined(language)) return false;
        var kind = code switch
        {
            "lost" => ConnectionNoticeKind.Lost,
            "restored" => ConnectionNoticeKind.Restored,
            _ => (ConnectionNoticeKind?)null,
        };
        if (kind is not { } k) return false;
        phrase = Create(k, language);
        // The rebuilt key has to equal the input exactly, so a returned phrase always has the key
        // it was parsed from.
        return phrase.CacheKey == key;
    }

    /// <summary>
    /// With four segments, only the third is compared, so "xx|yy|connection|zz" also counts as a
    /// connection key.
    /// </summary>
    public static bool IsConnectionKey(string? cacheKey)
        => cacheKey?.Split('|') is [_, _, Kind, _];

    /// <summary>
    /// When no tag matches, FirstOrDefault returns the enum's default value. The trailing "|" keeps
    /// a short tag from matching the start of a longer one.
    /// </summary>
    public static AnnouncementLanguage LanguageOf(AnnouncementPhrase phrase)
        => AnnouncementLanguages.All.FirstOrDefault(
            l => phrase.CacheKey.StartsWith(AnnouncementLanguages.Tag(l) + "|", StringComparison.Ordinal));

    private static string Code(ConnectionNoticeKind kind)
        => kind == ConnectionNoticeKind.Lost ? "lost" : "restored";
}
