namespace ZalsaRia.Speech;

/// <summary>
/// The availability chain in one voice: the premium voice first, the
/// local voice when the premium one is missing or fails.
/// </summary>
public sealed class FallbackVoice(IVoice? premium, IVoice local) : IVoice
{
    public string Name => premium is null ? local.Name : $"{premium.Name} → {local.Name}";

    public async Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        if (premium is not null)
        {
            // Any failure from the premium voice falls through to the local voice. Cancellation is
            // rethrown, so the local voice is not started after a cancel.
            try { await premium.SpeakAsync(phrase, ct).ConfigureAwait(false); return; }
            catch (Exception ex) when (ex is not OperationCanceledException) { }
        }
        await local.SpeakAsync(phrase, ct).ConfigureAwait(false);
    }
}
