using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>El nombre de la app tal como se muestra.</summary>
public static class Brand
{
    public const string Name = "ZalsaRia";
}

/// <summary>Textos de la copia instalada desde Microsoft Store.</summary>
public static class StoreStrings
{
    /// <summary>
    /// Every language except Zh and Ko gets the Spanish text.
    /// </summary>
    public static string UpdatesFromStore(AnnouncementLanguage language) => language switch
    {
        AnnouncementLanguage.Zh => "此版本通过 Microsoft Store 自动更新。",
        AnnouncementLanguage.Ko => "이 버전은 Microsoft Store에서 자동으로 업데이트돼요.",
        _ => "Esta copia se actualiza sola desde Microsoft Store.",
    };
}

/// <summary>Nombres de voz para mostrar.</summary>
public static class VoiceNames
{
    /// <summary>"es-AR-ElenaNeural" → "Elena"; un nombre sin ese formato queda igual.</summary>
    public static string Display(string voice)
    {
        // Keeps what follows the last '-'. With no '-', LastIndexOf gives -1 and the whole string
        // is kept. For example, "es-AR-ElenaNeural" becomes "ElenaNeural".
        var name = voice[(voice.LastIndexOf('-') + 1)..];
        // The longer suffix is tried first. Otherwise "MultilingualNeural" would lose only
        // "Neural" and leave "Multilingual".
        foreach (var suffix in new[] { "MultilingualNeural", "Neural" })
            if (name.EndsWith(suffix, StringComparison.Ordinal) && name.Length > suffix.Length)
                return name[..^suffix.Length];
        // A trailing '-' leaves nothing, so the full name is shown instead of a blank.
        return name.Length > 0 ? name : voice;
    }
}
