/*
 * Fixes the speech library's output: amount words in Spanish, Chinese and Korean, phrase templates
 * and cache keys, key parsing, language codes, closing-of-day phrases, voice-pack plans, feedback
 * messages, the announcement queue, fallback voices, connection-notice clips and the
 * text-to-speech HTTP client. A phrase carries its text and a cache key, and that key names the
 * phrase's clip in packs, server requests and the clip store. Network calls are replaced by
 * delegates or a scripted handler, and RecordingVoice records what would be spoken.
 */
using System.Net;
using ZalsaRia.Speech;

namespace ZalsaRia.Tests;

public class AmountWordsTests
{
    private static readonly VerbalizerOptions Dropped = new(CentsMode.Dropped, false);

    [Fact]
    public void Spanish_words_with_apocope_millions_and_cents()
    {
        var plain = VerbalizerOptions.Default with { Capitalize = false };
        Assert.Equal("un peso", SpanishAmountVerbalizer.Verbalize(1m, plain));
        // Apocope: 21 is spoken as "veintiún" before "pesos", and 1 as "un".
        Assert.Equal("veintiún pesos", SpanishAmountVerbalizer.Verbalize(21m, plain));
        Assert.Equal("dieciocho mil setecientos cincuenta pesos", SpanishAmountVerbalizer.Verbalize(18_750m, plain));
        // An exact million takes "de pesos"; once lower digits follow, as in 1,500,000, the "de"
        // is dropped.
        Assert.Equal("un millón de pesos", SpanishAmountVerbalizer.Verbalize(1_000_000m, plain));
        Assert.Equal("un millón quinientos mil pesos", SpanishAmountVerbalizer.Verbalize(1_500_000m, plain));
        // 101,100 splits into a thousands group of 101, spoken "ciento un" before "mil", and 100,
        // spoken "cien".
        Assert.Equal("ciento un mil cien pesos", SpanishAmountVerbalizer.Verbalize(101_100m, plain));
        // 31.01 gives "treinta y un pesos" plus "con un centavo".
        Assert.Equal("treinta y un pesos con un centavo", SpanishAmountVerbalizer.Verbalize(31.01m, plain));
        // With zero pesos only the cents are spoken.
        Assert.Equal("cincuenta centavos", SpanishAmountVerbalizer.Verbalize(0.50m, plain));
        Assert.Equal("doce pesos", SpanishAmountVerbalizer.Verbalize(12.50m, Dropped));
        Assert.Equal("Doce pesos con cincuenta centavos", SpanishAmountVerbalizer.Verbalize(12.50m));
        // The largest tested amount is spoken as thousands of millions, up to 999,999,999,999.99.
        Assert.Equal("novecientos noventa y nueve mil novecientos noventa y nueve millones novecientos noventa y nueve mil novecientos noventa y nueve pesos con noventa y nueve centavos",
            SpanishAmountVerbalizer.Verbalize(999_999_999_999.99m, plain));
    }

    [Fact]
    public void Chinese_and_Korean_words_with_cents_spoken_and_dropped()
    {
        Assert.Equal("一万八千七百五十比索", ChineseAmountVerbalizer.Verbalize(18_750m));
        Assert.Equal("十二比索五十分", ChineseAmountVerbalizer.Verbalize(12.50m));
        Assert.Equal("十二比索", ChineseAmountVerbalizer.Verbalize(12.50m, Dropped));
        // The skipped hundreds and tens in 10,005 are spoken with a single 零.
        Assert.Equal("一万零五比索", ChineseAmountVerbalizer.Verbalize(10_005m));
        Assert.Equal("만 팔천칠백오십 페소", KoreanAmountVerbalizer.Verbalize(18_750m));
        // Korean reads 12.50 as a decimal after 점, with the trailing zero dropped, instead of
        // naming cents.
        Assert.Equal("십이 점 오 페소", KoreanAmountVerbalizer.Verbalize(12.50m));
        Assert.Equal("십이 페소", KoreanAmountVerbalizer.Verbalize(12.50m, Dropped));
    }

    [Fact]
    public void Amounts_outside_the_rules_are_not_spoken()
    {
        // Refused here: negative amounts, more than two decimals, currencies other than ARS, one
        // trillion for Chinese, and zero with a lowercase currency code for Korean.
        Assert.False(SpanishAmountVerbalizer.TryVerbalize(-1m, "ARS", out _));
        Assert.False(SpanishAmountVerbalizer.TryVerbalize(1.234m, "ARS", out _));
        Assert.False(SpanishAmountVerbalizer.TryVerbalize(10m, "USD", out _));
        Assert.False(ChineseAmountVerbalizer.TryVerbalize(1_000_000_000_000m, "ARS", out _));
        Assert.False(KoreanAmountVerbalizer.TryVerbalize(0m, "ars", out _));
        // Verbalize throws ArgumentException in the cases where TryVerbalize returns false.
        Assert.Throws<ArgumentException>(() => SpanishAmountVerbalizer.Verbalize(1.234m));
    }
}

public class PhraseTests
{
    [Fact]
    public void Phrase_text_and_key_in_each_language_and_mode()
    {
        // Returns "" when TryCreate fails, so a refused amount shows up as a text mismatch.
        string Text(AnnouncementLanguage l, AnnouncementMode m)
            => AnnouncementPhrase.TryCreate(1500m, "ARS", new VerbalizerOptions(Mode: m, Language: l), out var p)
                ? p.Text : "";
        Assert.Equal("Recibiste mil quinientos pesos.", Text(AnnouncementLanguage.Es, AnnouncementMode.Standard));
        Assert.Equal("Mil quinientos pesos.", Text(AnnouncementLanguage.Es, AnnouncementMode.Brief));
        Assert.Equal("Recibiste un pago de mil quinientos pesos.", Text(AnnouncementLanguage.Es, AnnouncementMode.Detailed));
        Assert.Equal("收到一千五百比索。", Text(AnnouncementLanguage.Zh, AnnouncementMode.Standard));
        Assert.Equal("一千五百比索。", Text(AnnouncementLanguage.Zh, AnnouncementMode.Brief));
        Assert.Equal("收到一笔付款，一千五百比索。", Text(AnnouncementLanguage.Zh, AnnouncementMode.Detailed));
        Assert.Equal("천오백 페소를 받으셨습니다.", Text(AnnouncementLanguage.Ko, AnnouncementMode.Standard));
        Assert.Equal("천오백 페소.", Text(AnnouncementLanguage.Ko, AnnouncementMode.Brief));
        Assert.Equal("천오백 페소 결제를 받으셨습니다.", Text(AnnouncementLanguage.Ko, AnnouncementMode.Detailed));

        Assert.True(AnnouncementPhrase.TryCreate(12.5m, "ARS",
            new VerbalizerOptions(CentsMode.Dropped, Mode: AnnouncementMode.Brief, Language: AnnouncementLanguage.Ko), out var key));
        // Key layout: language tag | mode in lower case | cents mode name | amount with two
        // decimals, so 12.5 is written 12.50.
        Assert.Equal("ko-KR|brief|Dropped|12.50", key.CacheKey);
        Assert.False(AnnouncementPhrase.TryCreate(-3m, "ARS", VerbalizerOptions.Default, out _));
    }

    [Fact]
    public void Keys_read_back_and_refuse_what_does_not_round_trip()
    {
        // Parsing rebuilds the options with Capitalize true.
        Assert.True(AnnouncementKeys.TryParse("zh-CN|detailed|Dropped|18750.00", out var amount, out var options));
        Assert.Equal(18_750m, amount);
        Assert.Equal(new VerbalizerOptions(CentsMode.Dropped, true, AnnouncementMode.Detailed, AnnouncementLanguage.Zh), options);

        // Only the exact written form parses: two decimals, a lower-case mode, a named cents mode,
        // a supported language and a numeric amount; a path-like amount and connection keys are
        // refused.
        Assert.False(AnnouncementKeys.TryParse("es-AR|standard|Spoken|18750.5", out _, out _));  // not how the key is written
        Assert.False(AnnouncementKeys.TryParse("es-AR|Standard|Spoken|18750.00", out _, out _));
        Assert.False(AnnouncementKeys.TryParse("es-AR|standard|0|18750.00", out _, out _));
        Assert.False(AnnouncementKeys.TryParse("en-US|standard|Spoken|18750.00", out _, out _));
        Assert.False(AnnouncementKeys.TryParse("es-AR|standard|Spoken|../../etc", out _, out _));
        Assert.False(AnnouncementKeys.TryParse(ConnectionPhrase.Create(ConnectionNoticeKind.Lost, AnnouncementLanguage.Es).CacheKey, out _, out _));
    }

    [Fact]
    public void Languages_tag_endonym_code_and_parse()
    {
        // All lists Es, Zh, Ko in that order.
        Assert.Equal(["es-AR", "zh-CN", "ko-KR"], AnnouncementLanguages.All.Select(AnnouncementLanguages.Tag));
        Assert.Equal(["Español", "中文", "한국어"], AnnouncementLanguages.All.Select(AnnouncementLanguages.Endonym));
        Assert.Equal(["es", "zh", "ko"], AnnouncementLanguages.All.Select(AnnouncementLanguages.Code));
        // Parse trims and ignores case, and accepts a full tag or a short code; null and
        // unsupported codes fall back to Es.
        Assert.Equal(AnnouncementLanguage.Zh, AnnouncementLanguages.Parse(" ZH-cn "));
        Assert.Equal(AnnouncementLanguage.Ko, AnnouncementLanguages.Parse("ko"));
        Assert.Equal(AnnouncementLanguage.Es, AnnouncementLanguages.Parse(null));
        Assert.Equal(AnnouncementLanguage.Es, AnnouncementLanguages.Parse("fr"));
    }

    [Fact]
    public void Closing_counts_payments_in_Spanish_only()
    {
        // Closing phrases exist only in Spanish: 21 uses apocope, while 1 uses a singular verb and
        // noun.
        Assert.True(ClosingPhrase.TryCreate(21, AnnouncementLanguage.Es, out var phrase));
        Assert.Equal("Cierre de caja. Hoy entraron veintiún cobros.", phrase.Text);
        Assert.True(ClosingPhrase.IsClosingKey(phrase.CacheKey));
        // A closing clip is named cierre-<count>.
        Assert.Equal("clips/cierre-21.mp3", VoicePackPlan.ClipFile(phrase));
        Assert.True(ClosingPhrase.TryCreate(1, AnnouncementLanguage.Es, out phrase));
        Assert.Equal("Cierre de caja. Hoy entró un cobro.", phrase.Text);
        Assert.True(ClosingPhrase.TryCreate(0, AnnouncementLanguage.Es, out phrase));
        // The closing phrase mentions no money amount, even when the count is zero.
        Assert.DoesNotContain("$", phrase.Text);
        Assert.False(ClosingPhrase.TryCreate(3, AnnouncementLanguage.Zh, out phrase));
        Assert.False(ClosingPhrase.TryCreate(-1, AnnouncementLanguage.Es, out phrase));
        // A hand-written key with a cierre mode but an amount field is not taken as a closing key.
        Assert.False(ClosingPhrase.IsClosingKey("es-AR|cierre|Spoken|3.00"));
    }

    [Fact]
    public void Voice_pack_plan_grid_names_clips_and_phrases()
    {
        // The grid holds 19,900 amounts: entry 999 is 1000 and steps of 10 follow, and the last
        // entry is one million.
        var grid = VoicePackPlan.DefaultAmounts().ToList();
        Assert.Equal(19_900, grid.Count);
        Assert.Equal([1000m, 1010m, 1020m], grid.Skip(999).Take(3));
        Assert.Equal(1_000_000m, grid[^1]);
        Assert.Equal("zh-CN-standard", VoicePackPlan.PackName(AnnouncementLanguage.Zh, AnnouncementMode.Standard));

        Assert.True(AnnouncementPhrase.TryCreate(1500.5m, "ARS", VerbalizerOptions.Default, out var amount));
        // The clip name is the amount times 100 with no separator: 1500.50 becomes 150050.
        Assert.Equal("clips/150050.mp3", VoicePackPlan.ClipFile(amount));

        var spanish = VoicePackPlan.PackPhrases(AnnouncementLanguage.Es, AnnouncementMode.Standard).ToList();
        // Only the Spanish standard pack adds closing phrases, one for each count from 0 to
        // PackMaxCount (hence + 1), and all its clip names are distinct.
        Assert.Equal(19_900 + ClosingPhrase.PackMaxCount + 1, spanish.Count);
        Assert.Equal(spanish.Count, spanish.Select(VoicePackPlan.ClipFile).Distinct().Count());
        Assert.Equal(19_900, VoicePackPlan.PackPhrases(AnnouncementLanguage.Es, AnnouncementMode.Brief).Count());
        Assert.Equal(19_900, VoicePackPlan.PackPhrases(AnnouncementLanguage.Ko, AnnouncementMode.Standard).Count());
    }

    [Fact]
    public void Feedback_message_and_WhatsApp_link()
    {
        // Labels stay in Spanish while the prompt follows the chosen language; the amount uses .
        // for thousands and , for decimals, and the message ends with an empty slot for the
        // correct wording.
        var message = VoiceFeedback.Message(15_200m, "Recibiste quince mil doscientos pesos.", AnnouncementLanguage.Zh, "1.4.0");
        Assert.Contains("Monto: $ 15.200\n", message);
        Assert.Contains("这条播报读得不对。", message);
        Assert.Contains("Idioma: 中文 (zh-CN)", message);
        Assert.Contains("Versión: 1.4.0", message);
        Assert.EndsWith("正确说法: ", message);
        Assert.Contains("Monto: $ 12,50", VoiceFeedback.Message(12.5m, "x", AnnouncementLanguage.Es, "1"));

        var url = VoiceFeedback.WhatsAppUrl(15_200m, "Recibiste…", AnnouncementLanguage.Es, "1.4.0", "5491122223333");
        Assert.StartsWith("https://wa.me/5491122223333?text=Hola%2C%20un%20aviso", url.AbsoluteUri);
        Assert.StartsWith("https://wa.me/" + VoiceFeedback.SupportWhatsApp + "?",
            VoiceFeedback.WhatsAppUrl(1m, "x", AnnouncementLanguage.Es, "1").AbsoluteUri);
    }
}

public class QueueTests
{
    private static AnnouncementPhrase Phrase(decimal amount)
        => AnnouncementPhrase.TryCreate(amount, "ARS", VerbalizerOptions.Default, out var p) ? p : throw new ArgumentException();

    [Fact]
    public async Task Speaks_in_order_drops_while_muted_and_reports_failures()
    {
        var voice = new RecordingVoice { FailOn = "Recibiste tres pesos." };
        var failed = new List<string>();
        // The queue takes a factory, so the voice can be swapped between phrases.
        await using var queue = new AnnouncementQueue(() => voice);
        queue.Failed += (p, _) => failed.Add(p.Text);

        await queue.EnqueueAsync(Phrase(1));
        await queue.EnqueueAsync(Phrase(2));
        await queue.EnqueueAsync(Phrase(3));
        await queue.EnqueueAsync(Phrase(4));
        // Three phrases are spoken, because 3 fails and the pump goes on to 4.
        await voice.WaitForAsync(3);
        queue.Muted = true;
        await queue.EnqueueAsync(Phrase(5));
        await Task.Delay(300); // the pump drains it without a sound

        Assert.Equal(["Recibiste un peso.", "Recibiste dos pesos.", "Recibiste cuatro pesos."], voice.Said);
        // The failure surfaces through Failed with its phrase, without stopping the queue.
        Assert.Equal(["Recibiste tres pesos."], failed);
    }

    [Fact]
    public async Task Fallback_speaks_locally_only_when_the_premium_voice_fails()
    {
        var premium = new RecordingVoice { Name = "premium" };
        var local = new RecordingVoice { Name = "local" };
        // Premium is tried first, and local only when premium throws.
        var voice = new FallbackVoice(premium, local);
        await voice.SpeakAsync(Phrase(1), default);
        premium.FailOn = "Recibiste dos pesos.";
        await voice.SpeakAsync(Phrase(2), default);

        // Name joins both voices' names with an arrow.
        Assert.Equal("premium → local", voice.Name);
        Assert.Equal(["Recibiste un peso."], premium.Said);
        Assert.Equal(["Recibiste dos pesos."], local.Said);
        // Cancellation is rethrown instead of falling back, so the local voice still has a single
        // entry.
        await Assert.ThrowsAsync<TaskCanceledException>(() =>
            new FallbackVoice(new RecordingVoice { Cancel = true }, local).SpeakAsync(Phrase(3), default));
        Assert.Single(local.Said);
    }
}

public class ConnectionClipTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "zalsaria-clips-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    [Fact]
    public void Phrase_is_created_and_parsed_back_from_its_key()
    {
        var lost = ConnectionPhrase.Create(ConnectionNoticeKind.Lost, AnnouncementLanguage.Ko);
        Assert.Equal("연결이 끊겼습니다.", lost.Text);
        // Connection keys read tag | standard | connection | kind.
        Assert.Equal("ko-KR|standard|connection|lost", lost.CacheKey);
        Assert.True(ConnectionPhrase.IsConnectionKey(lost.CacheKey));
        Assert.True(ConnectionPhrase.TryParseKey("es-AR|standard|connection|restored", out var restored));
        Assert.Equal("Conexión restablecida.", restored.Text);
        // LanguageOf takes the language from the phrase's key.
        Assert.Equal(AnnouncementLanguage.Es, ConnectionPhrase.LanguageOf(restored));
        Assert.False(ConnectionPhrase.TryParseKey("es-AR|standard|connection|gone", out _));
        Assert.False(ConnectionPhrase.TryParseKey("fr-FR|standard|connection|lost", out _));
        // Unknown kinds, unsupported languages and null are all refused.
        Assert.False(ConnectionPhrase.TryParseKey(null, out _));
    }

    [Fact]
    public async Task Prefetches_to_the_folder_and_plays_the_saved_clip()
    {
        var fetched = new List<string>();
        var played = new List<byte[]>();
        // The fetcher returns bytes only for "lost" keys and throws for any other key, so a
        // prefetch can partly succeed.
        var store = new ConnectionClipStore(_dir,
            (p, _) =>
            {
                fetched.Add(p.CacheKey);
                return p.CacheKey.EndsWith("lost") ? Task.FromResult(new byte[] { 1, 2 }) : throw new HttpRequestException("down");
            },
            (mp3, _) => { played.Add(mp3); return Task.CompletedTask; });

        // Prefetch asks for both notices in Chinese; only the lost clip is saved, as one file.
        await store.PrefetchAsync(AnnouncementLanguage.Zh);
        var lost = ConnectionPhrase.Create(ConnectionNoticeKind.Lost, AnnouncementLanguage.Zh);
        var restored = ConnectionPhrase.Create(ConnectionNoticeKind.Restored, AnnouncementLanguage.Zh);
        Assert.True(store.Has(lost));
        Assert.False(store.Has(restored));
        Assert.Single(Directory.GetFiles(_dir));

        await store.SpeakAsync(lost, default);
        Assert.Equal([1, 2], played.Single());
        // A clip that was never saved throws KeyNotFoundException, and so does a phrase whose key
        // is not a connection key.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => store.SpeakAsync(restored, default));
        await Assert.ThrowsAsync<KeyNotFoundException>(() =>
            store.SpeakAsync(new AnnouncementPhrase("x", "es-AR|standard|Spoken|1.00"), default));

        // The missing clip throws, so the fallback answers.
        var local = new RecordingVoice();
        await new FallbackVoice(store, local).SpeakAsync(restored, default);
        Assert.Equal([restored.Text], local.Said);

        await store.PrefetchAsync(AnnouncementLanguage.Zh);
        // Two fetches come from the first prefetch and one from the second, which retries only the
        // restored clip.
        Assert.Equal(3, fetched.Count); // the saved clip is not fetched again
    }
}

public class AzureTtsTests
{
    /// <summary>
    /// The text's &amp;, &lt; and &gt; are escaped in the SSML.
    /// </summary>
    [Fact]
    public void Ssml_escapes_voice_and_text()
        => Assert.Equal("<speak version='1.0' xml:lang='es-AR'><voice name='es-AR-ElenaNeural'>A &amp; B &lt;1&gt;</voice></speak>",
            AzureTts.Ssml("es-AR-ElenaNeural", "es-AR", "A & B <1>"));

    [Fact]
    public async Task Retries_429_and_5xx_then_returns_the_audio()
    {
        // Replies follow the listed codes in order, and the last code repeats.
        var handler = new ScriptedHandler(HttpStatusCode.TooManyRequests, HttpStatusCode.ServiceUnavailable, HttpStatusCode.OK);
        // The region forms the host name, and the key is sent in the subscription header.
        using var tts = new AzureTts(new HttpClient(handler), "brazilsouth", "secret");
        var audio = await tts.SynthesizeAsync("es-AR-ElenaNeural", "es-AR", "Recibiste un peso.", default);

        // After 429 and 503 the third request succeeds, for three requests in total.
        Assert.Equal([0xFF, 0xF3], audio);
        Assert.Equal(3, handler.Requests.Count);
        var last = handler.Requests[^1];
        Assert.Equal("https://brazilsouth.tts.speech.microsoft.com/cognitiveservices/v1", last.Url);
        Assert.Equal("secret", last.Key);
        Assert.Equal(AzureTts.OutputFormat, last.Format);
        Assert.Equal("application/ssml+xml", last.ContentType);
    }

    [Fact]
    public async Task Client_errors_are_not_retried_and_empty_audio_is_refused()
    {
        // A 401 is thrown at once with StatusCode set, after a single request.
        var refused = new ScriptedHandler(HttpStatusCode.Unauthorized);
        using var tts = new AzureTts(new HttpClient(refused), "r", "k");
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => tts.SynthesizeAsync("v", "es-AR", "x", default));
        Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        Assert.Single(refused.Requests);

        // A 200 with an empty body is refused with InvalidDataException.
        using var empty = new AzureTts(new HttpClient(new ScriptedHandler(HttpStatusCode.OK) { Body = [] }), "r", "k");
        await Assert.ThrowsAsync<InvalidDataException>(() => empty.SynthesizeAsync("v", "es-AR", "x", default));
    }

    private sealed class ScriptedHandler(params HttpStatusCode[] codes) : HttpMessageHandler
    {
        /// <summary>
        /// GetValues(...).Single() throws when a header is missing, so a request without one fails
        /// the test.
        /// </summary>
        public List<(string Url, string Key, string Format, string? ContentType)> Requests { get; } = [];
        public byte[] Body { get; init; } = [0xFF, 0xF3];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests.Add((request.RequestUri!.ToString(), request.Headers.GetValues("Ocp-Apim-Subscription-Key").Single(),
                request.Headers.GetValues("X-Microsoft-OutputFormat").Single(), request.Content!.Headers.ContentType!.ToString()));
            // The index is clamped to the last code, so extra requests repeat the last status.
            var code = codes[Math.Min(Requests.Count - 1, codes.Length - 1)];
            // Non-OK replies carry an empty body.
            return Task.FromResult(new HttpResponseMessage(code) { Content = new ByteArrayContent(code == HttpStatusCode.OK ? Body : []) });
        }
    }
}
