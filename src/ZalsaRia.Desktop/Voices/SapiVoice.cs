using System.Speech.Synthesis;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>Las voces SAPI de Windows, para cuando OneCore no está disponible.</summary>
public sealed class SapiVoice : IDesktopVoice
{
    private readonly SpeechSynthesizer _synth = new();
    private VoiceInfo? _voice;

    public SapiVoice(string? voiceName, AnnouncementLanguage lang, int volume, double rate)
    {
        _synth.SetOutputToDefaultAudioDevice();
        Volume = volume;
        Rate = rate;
        SelectVoice(voiceName, lang);
    }

    public string Name => "SAPI: " + (_voice?.Name ?? _synth.Voice.Name);

    public int Volume
    {
        get => _synth.Volume;
        set => _synth.Volume = Math.Clamp(value, 0, 100);
    }

    public double Rate
    {
        // Keeps the value as it was set; the synthesizer only holds the converted SAPI rate.
        get;
        set
        {
            field = value;
            _synth.Rate = SpeakingRates.ToSapi(value);
        }
    }

    public string? CurrentVoiceName => _voice?.Name;
    public AnnouncementLanguage? CurrentLanguage => _voice is null ? null : VoiceLanguages.FromTag(_voice.Culture.Name);

    public bool Speaks(AnnouncementLanguage lang) => CurrentLanguage == lang;

    /// <summary>
    /// Disabled voices are left out, so Pick never returns one that SelectVoice cannot use.
    /// </summary>
    private List<VoiceInfo> Voices => _synth.GetInstalledVoices().Where(v => v.Enabled).Select(v => v.VoiceInfo).ToList();

    public IReadOnlyList<string> InstalledVoices(AnnouncementLanguage lang)
        => Voices.Where(v => VoiceLanguages.FromTag(v.Culture.Name) == lang).Select(v => v.Name).ToList();

    public void SelectVoice(string? name, AnnouncementLanguage lang)
    {
        _voice = VoiceLanguages.Pick(Voices, v => v.Name, v => v.Culture.Name, name, lang);
        // On null the synthesizer keeps whatever voice it had.
        if (_voice is not null) _synth.SelectVoice(_voice.Name);
    }

    public async Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler is attached before speaking, so it compares each completion against this
        // prompt and ignores others.
        Prompt? prompt = null;
        EventHandler<SpeakCompletedEventArgs> completed = (_, e) =>
        {
            if (e.Prompt != prompt) return;
            // A canceled prompt ends as canceled with ct, not as an error.
            if (e.Error is not null) done.TrySetException(e.Error);
            else if (e.Cancelled) done.TrySetCanceled(ct);
            else done.TrySetResult();
        };
        _synth.SpeakCompleted += completed;
        try
        {
            prompt = _synth.SpeakAsync(phrase.Text);
            // Cancels only this prompt; its completion then arrives with Cancelled set.
            using (ct.Register(() => _synth.SpeakAsyncCancel(prompt)))
                await done.Task;
        }
        finally
        {
            // Detached on every path so handlers from past phrases do not pile up on the shared
            // synthesizer.
            _synth.SpeakCompleted -= completed;
        }
    }

    public void Dispose() => _synth.Dispose();
}
