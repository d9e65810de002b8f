namespace ZalsaRia.Speech;

/// <summary>Something that can say a phrase aloud; <see cref="AnnouncementQueue"/> speaks through it.</summary>
public interface IVoice
{
    string Name { get; }

    /// <summary>
    /// The voices here show that they cannot say a phrase by throwing.
    /// </summary>
    Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct);
}
