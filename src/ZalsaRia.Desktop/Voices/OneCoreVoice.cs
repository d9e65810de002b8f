using Windows.Media.SpeechSynthesis;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>
/// Las voces OneCore de Windows (Configuración › Hora e idioma › Voz). Falla al crearse si el
/// sistema no tiene ninguna, y entonces la app prueba con SAPI.
/// </summary>
public sealed class OneCoreVoice : IDesktopVoice
{
    private readonly SpeechSynthesizer _synth;
    private readonly ClipPlayer _player;
    private VoiceInformation? _voice;

    public OneCoreVoice(string? voiceName, AnnouncementLanguage lang, int volume, double rate)
    {
        if (SpeechSynthesizer.AllVoices.Count == 0) throw new InvalidOperationException("no OneCore voices");
        _synth = new SpeechSynthesizer();
        Volume = volume;
        Rate = rate;
        // La velocidad va en la síntesis; el reproductor toca a velocidad normal.
        _player = new ClipPlayer(() => Volume, () => 1.0);
        SelectVoice(voiceName, lang);
    }

    /// <summary>
    /// When no voice of the language was found, this shows the system default voice the synthesizer
    /// falls back to.
    /// </summary>
    public string Name => "OneCore: " + (_voice?.DisplayName ?? SpeechSynthesizer.DefaultVoice.DisplayName);
    public int Volume { get; set; }
    public double Rate { get; set; }
    public string? CurrentVoiceName => _voice?.DisplayName;
    /// <summary>
    /// Null when Pick found nothing, so Speaks is false even though the default voice would still
    /// talk.
    /// </summary>
    public AnnouncementLanguage? CurrentLanguage => _voice is null ? null : VoiceLanguages.FromTag(_voice.Language);

    public bool Speaks(AnnouncementLanguage lang) => CurrentLanguage == lang;

    public IReadOnlyList<string> InstalledVoices(AnnouncementLanguage lang)
        => SpeechSynthesizer.AllVoices.Where(v => VoiceLanguages.FromTag(v.Language) == lang).Select(v => v.DisplayName).ToList();

    public void SelectVoice(string? name, AnnouncementLanguage lang)
    {
        _voice = VoiceLanguages.Pick(SpeechSynthesizer.AllVoices.ToList(), v => v.DisplayName, v => v.Language, name, lang);
        // On null the synthesizer keeps its previous or default voice, while CurrentVoiceName
        // reports null.
        if (_voice is not null) _synth.Voice = _voice;
    }

    public async Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        // Read per phrase, so a rate change applies to the next phrase.
        _synth.Options.SpeakingRate = Rate;
        using var speech = await _synth.SynthesizeTextToStreamAsync(phrase.Text).AsTask(ct);
        await _player.PlayAsync(speech, speech.ContentType, ct);
    }

    public void Dispose()
    {
        _player.Dispose();
        _synth.Dispose();
    }
}
