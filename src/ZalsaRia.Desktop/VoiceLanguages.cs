using System;
using System.Linq;
using System.Collections.Generic;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>
/// Helpers de idioma de la UI para elegir y verificar las voces del TTS.
/// </summary>
public static class VoiceLanguages
{
    /// <summary>
    /// Tags de SO de voces integradas preferidas para un idioma, en orden de
    /// preferencia.
    /// </summary>
    public static IReadOnlyList<string> Preferred(AnnouncementLanguage lang) => lang switch
    {
        AnnouncementLanguage.Zh => new[] { "zh-CN", "zh-TW", "zh-HK" },
        AnnouncementLanguage.Ko => ["ko-KR"],
        _ => new[] { "es-AR", "es-US", "es-MX", "es-419", "es-ES" },
    };

    /// <summary>Prefijo BCP-47 de un idioma (ej. "es").</summary>
    public static string Prefix(AnnouncementLanguage lang) => lang switch
    {
        AnnouncementLanguage.Zh => "zh",
        AnnouncementLanguage.Ko => "ko",
        _ => "es",
    };

    /// <summary>
    /// Idioma al que pertenece un tag BCP-47 del SO, o null si no corresponde a
    /// ninguno de los soportados.
    /// </summary>
    public static AnnouncementLanguage? FromTag(string tag)
    {
        // Matches by case-insensitive prefix, so "ZH-hk" maps to Zh. The first language in All
        // whose prefix matches wins. Returns null when no prefix matches.
        foreach (AnnouncementLanguage lang in AnnouncementLanguages.All)
        {
            if (tag.StartsWith(Prefix(lang), StringComparison.OrdinalIgnoreCase)) return lang;
        }
        return null;
    }

    /// <summary>
    /// Voz a usar: la guardada por nombre (si sigue instalada y es del idioma pedido),
    /// o la mejor opción por tag. Valor = nombre de la voz; <c>T</c> = tipo de voz de
    /// la plataforma de ClientCore o de Speech (la lógica no depende del wrapper).
    /// </summary>
    public static T? Pick<T>(IReadOnlyList<T> voices, Func<T, string> name, Func<T, string> tag,
        string? wanted, AnnouncementLanguage lang) where T : class
    {
        // A saved name only counts if that voice still has the requested language, so a saved
        // voice from another language is ignored.
        T? chosen = voices.FirstOrDefault(v => name(v) == wanted
            && FromTag(tag(v)) == lang);
        // ??= keeps the first hit. Tags are tried in Preferred order, so "es-AR" beats "es-ES"
        // whatever order the system lists its voices in.
        foreach (string p in Preferred(lang))
            chosen ??= voices.FirstOrDefault(v => tag(v).Equals(p, StringComparison.OrdinalIgnoreCase));
        // Cualquier voz del idioma antes que caer al default del SO (ej. zh-CN con
        // sólo zh-HK-Sara). El usuario verá en el selector qué está eligiendo.
        return chosen ?? voices.FirstOrDefault(v => FromTag(tag(v)) == lang);
    }
}
