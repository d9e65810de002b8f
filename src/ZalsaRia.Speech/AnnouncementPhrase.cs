namespace ZalsaRia.Speech;

/// <summary>
/// A payment announcement ready to speak: the <see cref="Text"/> a voice
/// renders and the <see cref="CacheKey"/> that names its audio.
/// </summary>
/// <remarks>
/// One place where the spoken text is decided. Derived from the options
/// rather than stored on them, so the text and the key always name the
/// same language.
/// </remarks>
public sealed record AnnouncementPhrase(string Text, string CacheKey)
{
    /// <summary>False for amounts this pipeline does not speak (<see cref="AmountRules.IsSpeakable"/>).</summary>
    public static bool TryCreate(decimal amount, string currency,
                                 VerbalizerOptions options, out AnnouncementPhrase phrase)
    {
        // On a false return the caller gets null.
        phrase = null!;

        // Capitalisation belongs to the sentence, added below.
        var body = options with { Capitalize = false };

        string? sentence;
        // Any language other than Zh and Ko is spoken in Spanish.
        if (options.Language == AnnouncementLanguage.Zh)
        {
            if (!ChineseAmountVerbalizer.TryVerbalize(amount, currency, out var words, body)) return false;
            // Modes other than Brief and Detailed take the default arm.
            sentence = options.Mode switch
            {
                AnnouncementMode.Brief => words + "。",
                AnnouncementMode.Detailed => "收到一笔付款，" + words + "。",
                _ => "收到" + words + "。",
            };
        }
        else if (options.Language == AnnouncementLanguage.Ko)
        {
            if (!KoreanAmountVerbalizer.TryVerbalize(amount, currency, out var words, body)) return false;
            sentence = options.Mode switch
            {
                AnnouncementMode.Brief => words + ".",
                AnnouncementMode.Detailed => words + " 결제를 받으셨습니다.",
                _ => words + "를 받으셨습니다.",
            };
        }
        else
        {
            if (!SpanishAmountVerbalizer.TryVerbalize(amount, currency, out var words, body)) return false;
            // Brief capitalises the first letter under es-AR rules, which requires the words to be
            // non-empty.
            sentence = options.Mode switch
            {
                // Brief mode has no opener, so the amount itself starts
                // the sentence and takes the capital.
                AnnouncementMode.Brief => char.ToUpper(words[0], System.Globalization.CultureInfo.GetCultureInfo("es-AR")) + words[1..] + ".",
                AnnouncementMode.Detailed => "Recibiste un pago de " + words + ".",
                _ => "Recibiste " + words + ".",
            };
        }

        // AnnouncementKeys.TryParse requires this exact string back, so any change to the format
        // must be mirrored there. The amount always has two decimals, so 1234.5 is written
        // 1234.50. Capitalize and currency are not part of the key.
        var key = string.Join('|',
            AnnouncementLanguages.Tag(options.Language),
            options.Mode.ToString().ToLowerInvariant(),
            options.Cents,
            amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));

        phrase = new AnnouncementPhrase(sentence, key);
        return true;
    }
}
