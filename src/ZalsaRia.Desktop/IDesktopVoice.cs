using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>
/// Voz del escritorio con selección de voz, tasa y volumen.
/// </summary>
public interface IDesktopVoice : IVoice, IDisposable
{
    /// <summary>Volumen del sintetizador, 0-100.</summary>
    int Volume { get; set; }
    /// <summary>Tasa del sintetizador.</summary>
    double Rate { get; set; }
    /// <summary>Nombre de la voz actual, o null si no eligió una en especial.</summary>
    string? CurrentVoiceName { get; }
    /// <summary>Idioma de la voz actual; null si no eligió una en especial.</summary>
    AnnouncementLanguage? CurrentLanguage { get; }

    /// <summary>
    /// The window treats false as having no usable voice for the language. It then shows the
    /// missing-voice warning and ignores the current name.
    /// </summary>
    bool Speaks(AnnouncementLanguage lang);
    /// <summary>
    /// An empty list leaves the window's voice box with only a disabled placeholder.
    /// </summary>
    IReadOnlyList<string> InstalledVoices(AnnouncementLanguage lang);
    void SelectVoice(string name, AnnouncementLanguage lang);
}
