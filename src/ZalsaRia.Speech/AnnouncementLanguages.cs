namespace ZalsaRia.Speech;

/// <summary>The languages announcements are made in: es-AR, Mandarin and Korean.</summary>
public enum AnnouncementLanguage { Es, Zh, Ko }

/// <summary>
/// Tags, native names and codes of the announcement languages.
/// </summary>
public static class AnnouncementLanguages
{
    /// <summary>The three languages announcements are made in.</summary>
    public static IReadOnlyList<AnnouncementLanguage> All { get; } =
        [AnnouncementLanguage.Es, AnnouncementLanguage.Zh, AnnouncementLanguage.Ko];

    /// <summary>
    /// Any value without its own case falls to es-AR.
    /// </summary>
    public static string Tag(AnnouncementLanguage lang) => lang switch
    {
        AnnouncementLanguage.Zh => "zh-CN",
        AnnouncementLanguage.Ko => "ko-KR",
        _ => "es-AR"
    };

    public static string Endonym(AnnouncementLanguage lang) => lang switch
    {
        AnnouncementLanguage.Zh => "中文",
        AnnouncementLanguage.Ko => "한국어",
        _ => "Español"
    };

    /// <summary>
    /// The enum name in lower case ("es", "zh", "ko"). Renaming a member changes its code.
    /// </summary>
    public static string Code(AnnouncementLanguage lang) => lang.ToString().ToLowerInvariant();

    /// <summary>
    /// Case and surrounding spaces are ignored. Null, empty or unknown codes parse as Spanish.
    /// </summary>
    public static AnnouncementLanguage Parse(string? code) => code?.Trim().ToLowerInvariant() switch
    {
        "zh" or "zh-cn" => AnnouncementLanguage.Zh,
        "ko" or "ko-kr" => AnnouncementLanguage.Ko,
        _ => AnnouncementLanguage.Es
    };
}
