namespace ZalsaRia.Speech;

/// <summary>
/// The feedback link: a WhatsApp message to support with a template that
/// describes the announcement that sounded off — the amount, what was said,
/// the language and the version.
/// </summary>
public static class VoiceFeedback
{
    /// <summary>Default support number.</summary>
    public const string SupportWhatsApp = "5491100000000";

    /// <summary>
    /// The pre-filled message; the amount is formatted with the es-AR
    /// culture so the thousands separator shows as a dot ("$ 15.200").
    /// </summary>
    public static string Message(decimal amount, string phrase,
        AnnouncementLanguage language, string appVersion)
    {
        var es = System.Globalization.CultureInfo.GetCultureInfo("es-AR");
        // A whole amount has no decimals: 15200 gives "$ 15.200", but 15200.5 gives "$ 15.200,50".
        var money = "$ " + amount.ToString(decimal.Truncate(amount) == amount ? "#,0" : "#,0.00", es);
        // Mandarin and Korean also explain the mismatch in their own language.
        var inZh = language == AnnouncementLanguage.Zh ? "这条播报读得不对。\n" : "";
        var inKo = language == AnnouncementLanguage.Ko ? "이 안내가 이상하게 들렸어요.\n" : "";
        // The message ends on this label with nothing after it, so the user writes the correct
        // phrase.
        var shouldBe = language switch
        {
            AnnouncementLanguage.Zh => "Lo correcto sería / 正确说法: ",
            AnnouncementLanguage.Ko => "Lo correcto sería / 올바른 표현: ",
            _ => "Lo correcto sería: ",
        };
        // The Spanish opening always comes first; Mandarin or Korean add one line of their own.
        return $"Hola, un aviso de ZalsaRia sonó mal.\n{inZh}{inKo}" +
               $"Monto: {money}\n" +
               $"Idioma: {AnnouncementLanguages.Endonym(language)} ({AnnouncementLanguages.Tag(language)})\n" +
               $"Frase: {phrase}\n" +
               $"Versión: {appVersion}\n" +
               shouldBe;
    }

    /// <summary>The WhatsApp link; the support number unless another is given.</summary>
    public static Uri WhatsAppUrl(decimal amount, string phrase,
        AnnouncementLanguage language, string appVersion,
        string number = SupportWhatsApp)
        => new("https://wa.me/" + number +
            "?text=" + Uri.EscapeDataString(Message(amount, phrase, language, appVersion)));
}
