namespace ZalsaRia.Speech;

/// <summary>
/// Which flavor of announcement: Standard reads an amount, Cierre a closing.
/// </summary>
public enum AnnouncementMode
{
    /// <summary>
    /// Names appear lower-cased in cache keys and pack names ("cierre", "es-AR-standard"), so
    /// renaming a member changes those keys.
    /// </summary>
    Standard,
    Cierre,
    Brief,
    Detailed,
}

/// <summary>
/// Cents behaviours for the verbalizers: Spoken reads them, Dropped leaves
/// them out.
/// </summary>
public enum CentsMode { Spoken, Dropped }

/// <param name="Capitalize">
/// First word capitalized; on by default. Scripts without case ignore it.
/// </param>
/// <param name="Language">The voice's language: verbalizer, text and clip folder. Spanish by default.</param>
public sealed record VerbalizerOptions(
    CentsMode Cents = CentsMode.Spoken,
    bool Capitalize = true,
    AnnouncementMode Mode = AnnouncementMode.Standard,
    AnnouncementLanguage Language = AnnouncementLanguage.Es)
{
    /// <summary>
    /// Records are immutable; a `with` copy gives a variant without touching this shared instance.
    /// </summary>
    public static VerbalizerOptions Default { get; } = new();
}
