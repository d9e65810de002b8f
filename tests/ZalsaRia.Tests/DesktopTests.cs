/*
 * Checks the desktop client's parts that need no live server: banner and plan-card texts for each
 * connection state and language, voice choice and speaking-rate mapping, the on-disk store and
 * config loading, and the premium voice sources (recorded packs, server clips and pack downloads).
 * The storage and pack tests each work in their own temp folder, named with a fresh GUID and
 * deleted in Dispose, so tests never share files. The HTTP tests plug in a handler that keeps the
 * last request and answers from a delegate, so each test scripts the server's replies without a
 * network.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;
using ZalsaRia.Desktop;
using ZalsaRia.Speech;

namespace ZalsaRia.Tests;

public class StatusTextTests
{
    /// <summary>
    /// The exact Spanish strings expected below only hold for this table.
    /// </summary>
    private static readonly UiStrings T = UiStrings.Es;

    [Fact]
    public void Every_state_has_its_label_and_banner_in_each_language()
    {
        // Walks every announcement language and every ConnectionState value, so an enum member
        // without a label or a banner title in any language fails here.
        foreach (var language in AnnouncementLanguages.All)
        {
            var t = UiStrings.For(language);
            foreach (var state in Enum.GetValues<ConnectionState>())
            {
                Assert.False(string.IsNullOrWhiteSpace(t.StateLabel(state)), $"{language} {state}");
                Assert.False(string.IsNullOrWhiteSpace(StatusText.Banner(t, state, true, false).Title), $"{language} {state}");
            }
        }
        // Assert.Same expects For to hand back the shared static tables rather than build new ones
        // on each call.
        Assert.Same(UiStrings.Zh, UiStrings.For(AnnouncementLanguage.Zh));
        Assert.Same(UiStrings.Ko, UiStrings.For(AnnouncementLanguage.Ko));
    }

    [Fact]
    public void Banner_offers_the_way_out_of_each_state()
    {
        Assert.Equal(BannerAction.OpenPanel, StatusText.Banner(T, ConnectionState.AuthorizationRequired, true, false).Action);
        Assert.Equal(BannerAction.OpenPanel, StatusText.Banner(T, ConnectionState.SubscriptionRequired, true, false).Action);
        var down = StatusText.Banner(T, ConnectionState.Disconnected, true, false);
        Assert.Equal((BannerTone.Error, BannerAction.RetryNow, T.Retry), (down.Tone, down.Action, down.ActionText));
        Assert.Equal(BannerAction.Unmute, StatusText.Banner(T, ConnectionState.Connected, true, true).Action);
        Assert.Equal(BannerAction.OpenSpeechSettings, StatusText.Banner(T, ConnectionState.Connected, false, false).Action);
        // The `is var` pattern reads two properties of one banner in a single expression; a
        // reconnecting banner shows the sync glyph and offers no action.
        Assert.Equal((BannerGlyph.Sync, false), (StatusText.Banner(T, ConnectionState.Reconnecting, true, false) is var r ? (r.Glyph, r.HasAction) : default));
        Assert.Equal(BannerGlyph.Alert, StatusText.Banner(T, ConnectionState.ResumingMissedEvents, true, false).Glyph);

        Assert.Equal("Mercado Pago conectado · Kiosco Norte", StatusText.Banner(T, ConnectionState.Connected, true, false, " Kiosco Norte ").Text);
        Assert.Equal("Mercado Pago conectado", StatusText.Banner(T, ConnectionState.Connected, true, false, "mercado pago").Text);
        // Null from ShownAccount means no account suffix is shown for that value.
        Assert.Null(StatusText.ShownAccount("cuenta desconocida"));
    }

    [Fact]
    public void Plan_card_for_each_plan()
    {
        // Card receives today as a fixed date; inThree is noon three days ahead, so the card reads
        // "3 days" whatever the current hour.
        var today = DateTime.Today;
        var inThree = new DateTimeOffset(today.AddDays(3).AddHours(12));
        PlanCardModel Card(PlanKind kind, DateTimeOffset? until = null, int discount = 0, bool subscribed = false,
            ConnectionState state = ConnectionState.Connected)
            => PlanText.Card(T, new PlanStatus(kind, until, discount, subscribed), state, today)!;

        Assert.Equal((BannerTone.Warn, "Prueba gratis", "Quedan 3 días", "Activar"), Flat(Card(PlanKind.Trial, inThree)));
        Assert.Equal((BannerTone.Ok, "Prueba gratis", "Quedan 3 días · pago activado", "Ver plan"), Flat(Card(PlanKind.Trial, inThree, subscribed: true)));
        // Both sides format the date as dd/MM in the current culture, so the check holds on any
        // machine; a discount of 20 is appended as a percentage.
        Assert.Equal((BannerTone.Ok, "Suscripción activa", $"Pagada hasta el {inThree.ToString("dd/MM")} · 20 % de descuento", "Ver plan"),
            Flat(Card(PlanKind.Paid, inThree, 20, true)));
        // A discount of 100 adds no percentage; only the paid-until text remains.
        Assert.Equal("Pagada hasta el " + inThree.ToString("dd/MM"), Card(PlanKind.Paid, inThree, 100).Detail);
        // Grace cards keep the warning tone and the pay action whether or not an end date is
        // given.
        Assert.Equal((BannerTone.Warn, "Falta el pago", "Pagar"), (Card(PlanKind.Grace, inThree).Tone, Card(PlanKind.Grace).Title, Card(PlanKind.Grace).ActionText));
        Assert.Equal((BannerTone.Ok, "Plan bonificado", "Sin cargo", "Ver plan"), Flat(Card(PlanKind.Free)));
        Assert.Equal((BannerTone.Error, "Suscripción vencida", "No se anuncian cobros", "Pagar"), Flat(Card(PlanKind.Expired)));
        Assert.Null(PlanText.Card(T, new PlanStatus(PlanKind.Expired, null, 0, false), ConnectionState.SubscriptionRequired, today));

        static (BannerTone, string, string, string) Flat(PlanCardModel c) => (c.Tone, c.Title, c.Detail, c.ActionText);
    }
}

public class DesktopVoiceRuleTests
{
    /// <summary>
    /// Plain voice with a name and a language tag; Pick takes selector lambdas, so it works over
    /// any voice type.
    /// </summary>
    private sealed record Voice(string Name, string Tag);

    [Fact]
    public void Pick_keeps_the_saved_voice_then_prefers_tags_then_any_of_the_language()
    {
        var voices = new List<Voice> { new("Sabina", "es-MX"), new("Helena", "es-ES"), new("Elena", "es-AR"), new("Sara", "zh-HK"), new("Heami", "ko-KR") };
        Voice? Pick(string? wanted, AnnouncementLanguage lang) => VoiceLanguages.Pick(voices, v => v.Name, v => v.Tag, wanted, lang);

        // A saved voice is kept when its tag belongs to the requested language.
        Assert.Equal("Helena", Pick("Helena", AnnouncementLanguage.Es)!.Name);
        Assert.Equal("Elena", Pick("Heami", AnnouncementLanguage.Es)!.Name);   // saved, but another language
        Assert.Equal("Elena", Pick(null, AnnouncementLanguage.Es)!.Name);
        // The only Chinese voice is zh-HK, not zh-CN, so with no preferred tag present any voice
        // of the language is accepted.
        Assert.Equal("Sara", Pick(null, AnnouncementLanguage.Zh)!.Name);
        // With only the first two voices there is no Korean voice, and Pick returns null rather
        // than a voice of another language.
        Assert.Null(VoiceLanguages.Pick(voices.Take(2).ToList(), v => v.Name, v => v.Tag, null, AnnouncementLanguage.Ko));
        // FromTag ignores case; tags of languages outside the supported set give null.
        Assert.Equal(AnnouncementLanguage.Ko, VoiceLanguages.FromTag("KO-kr"));
        Assert.Null(VoiceLanguages.FromTag("en-US"));
    }

    [Fact]
    public void Speaking_rates_map_to_SAPI()
    {
        // Slow and fast sit two steps either side of zero on the SAPI rate scale, which runs from
        // -10 to 10.
        Assert.Equal(-2, SpeakingRates.ToSapi(SpeakingRates.Slow));
        Assert.Equal(0, SpeakingRates.ToSapi(SpeakingRates.Normal));
        Assert.Equal(2, SpeakingRates.ToSapi(SpeakingRates.Fast));
    }
}

public class DesktopStorageTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "zalsaria-store-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Deleted recursively, and only if the test created it.
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    [Fact]
    public void Store_round_trips_settings_cursor_and_token()
    {
        // A store opened on an empty folder has no token.
        var store = new LocalStore(_dir);
        Assert.Null(store.ReadToken());
        store.State.Language = "ko";
        store.State.Volume = 40;
        store.State.Notices = NoticePreferences.FromLegacy(true);
        store.State.ConnectionNotices = new ConnectionNoticePreferences { LostVoice = false };
        // Only the settings go through Save; LastSequence, LedgerEpoch and the token are assigned
        // or written without it, yet the second store reads all three back, so each is persisted
        // when set.
        store.Save();
        store.LastSequence = 42;
        store.LedgerEpoch = "epoch-1";
        store.WriteToken("tok");

        var again = new LocalStore(_dir);
        Assert.Equal(("ko", 40, 42L, "epoch-1", "tok"), (again.State.Language, again.State.Volume, again.LastSequence, again.LedgerEpoch, again.ReadToken()));
        // FromLegacy(true) turns the old single on/off flag into preferences with ScreenQr on.
        Assert.True(again.State.Notices!.ScreenQr);
        Assert.False(again.State.ConnectionNotices!.LostVoice);
        // No .tmp files may be left behind once the writes above have finished.
        Assert.Empty(Directory.GetFiles(_dir, "*.tmp"));

        again.DeleteToken();
        // A fresh store confirms DeleteToken removed the token from disk, not just from memory.
        Assert.Null(new LocalStore(_dir).ReadToken());
    }

    [Fact]
    public void A_corrupt_file_is_a_fresh_start()
    {
        Directory.CreateDirectory(_dir);
        // Truncated JSON in settings and non-JSON in the cursor: the store must open with defaults
        // instead of throwing.
        File.WriteAllText(Path.Combine(_dir, "settings.json"), "{ \"volume\": ");
        File.WriteAllText(Path.Combine(_dir, "cursor.json"), "garbage");
        var store = new LocalStore(_dir);
        // Defaults are volume 100, normal rate and the premium voice on.
        Assert.Equal((100, SpeakingRates.Normal, true), (store.State.Volume, store.State.SpeakingRate, store.State.UsePremiumVoice));
        Assert.Null(store.LastSequence);
        // Saving over the corrupt file must leave one that reads back.
        store.Save();
        Assert.Equal(100, new LocalStore(_dir).State.Volume);
    }

    [Fact]
    public void Config_ships_pointing_at_this_machine_and_falls_back_to_defaults()
    {
        // Reads the appsettings.json copied beside the test binaries under Desktop.
        var shipped = AppConfig.Load(Path.Combine(AppContext.BaseDirectory, "Desktop", "appsettings.json"));
        Assert.Equal("http://127.0.0.1:5080", shipped.ServerUrl);
        Assert.Equal(TimeSpan.FromMinutes(2), shipped.ConnectionNotices.LostAfter);

        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, "appsettings.json");
        // The raw string has a // comment and camelCase keys, so Load must allow comments and
        // match names case-insensitively; lostAfter is read as an hh:mm:ss TimeSpan.
        File.WriteAllText(path, """
            { // a comment
              "serverUrl": "http://127.0.0.1:6000", "speakCents": false, "freshnessWindowSeconds": 30,
              "connectionNotices": { "enabled": false, "lostAfter": "00:05:00" } }
            """);
        var custom = AppConfig.Load(path);
        Assert.Equal(("http://127.0.0.1:6000", false, 30, false), (custom.ServerUrl, custom.SpeakCents, custom.FreshnessWindowSeconds, custom.ConnectionNotices.Enabled));
        Assert.Equal(TimeSpan.FromMinutes(5), custom.ConnectionNotices.LostAfter);
        // restoredAfter is absent from the file and keeps its 30-second default, so a nested
        // section overrides only the keys it names.
        Assert.Equal(TimeSpan.FromSeconds(30), custom.ConnectionNotices.RestoredAfter);

        File.WriteAllText(path, "not json");
        // An unparsable file and a missing one both fall back to the defaults of new AppConfig();
        // SpeakCents defaults to true.
        Assert.Equal(new AppConfig().ServerUrl, AppConfig.Load(path).ServerUrl);
        Assert.True(AppConfig.Load(Path.Combine(_dir, "missing.json")).SpeakCents);
    }
}

public class PremiumVoiceTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "zalsaria-pack-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// WritePack writes straight into the folder, so it is created up front, and Dispose can delete
    /// it without checking.
    /// </summary>
    public PremiumVoiceTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Builds a default Spanish phrase, and throws if the amount cannot be spoken, so a bad test
    /// amount fails loudly.
    /// </summary>
    private static AnnouncementPhrase Phrase(decimal amount)
        => AnnouncementPhrase.TryCreate(amount, "ARS", VerbalizerOptions.Default, out var p) ? p : throw new ArgumentException();

    /// <summary>
    /// The index maps two clips, but only the 21 clip is stored; the 22 entry points to a path that
    /// is not in the archive, so tests can check an index that does not match the zip.
    /// </summary>
    private string WritePack(string name, byte[] clip)
    {
        var path = Path.Combine(_dir, name);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        var index = new VoicePackIndex(1, "es-AR", "standard", "es-AR-ElenaNeural", "audio/mpeg",
            new() { [VoicePackPlan.ClipFile(Phrase(21))] = "a/21.mp3", [VoicePackPlan.ClipFile(Phrase(22))] = "a/missing.mp3" });
        // JsonSerializerOptions.Web writes camelCase names, matching how the pack reader is
        // expected to read the index.
        using (var s = zip.CreateEntry("index.json").Open()) JsonSerializer.Serialize(s, index, JsonSerializerOptions.Web);
        using (var s = zip.CreateEntry("a/21.mp3").Open()) s.Write(clip);
        return path;
    }

    [Fact]
    public async Task Pack_voice_plays_the_recorded_clip_and_fails_over_without_one()
    {
        // Count is 2, the entries in the index, even though the zip holds only one clip.
        using var pack = VoicePack.Open(WritePack("es-AR-standard.zip", [7, 7, 7]));
        Assert.Equal((2, "es-AR-ElenaNeural"), (pack.Count, pack.Index.Voice));
        var played = new List<byte[]>();
        VoicePack? current = pack;
        var voice = new VoicePackVoice(() => current, (mp3, _) => { played.Add(mp3); return Task.CompletedTask; });

        await voice.SpeakAsync(Phrase(21), default);
        Assert.Equal([7, 7, 7], played.Single());
        // Name is the short form of the index's voice id, without its locale prefix and trailing
        // suffix.
        Assert.Equal("Elena", voice.Name);
        await Assert.ThrowsAsync<KeyNotFoundException>(() => voice.SpeakAsync(Phrase(22), default));  // in the index, not in the zip
        // An amount missing from the index also throws KeyNotFoundException, the same error as a
        // missing clip, so a fallback voice can take over in both cases.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => voice.SpeakAsync(Phrase(23), default));
        current = null;
        await Assert.ThrowsAsync<KeyNotFoundException>(() => voice.SpeakAsync(Phrase(21), default));

        File.WriteAllText(Path.Combine(_dir, "bad.zip"), "not a zip");
        // ThrowsAny also accepts exceptions derived from InvalidDataException.
        Assert.ThrowsAny<InvalidDataException>(() => VoicePack.Open(Path.Combine(_dir, "bad.zip")));
    }

    [Fact]
    public async Task Server_clip_is_fetched_with_the_token_and_given_up_past_notBefore()
    {
        // Queries containing "slow" wait 5 seconds but honour cancellation; the body has two bytes
        // only when the bearer parameter is "tok", so the played bytes prove the token was sent.
        var handler = new Handler(async (request, ct) =>
        {
            if (request.RequestUri!.Query.Contains("slow")) await Task.Delay(TimeSpan.FromSeconds(5), ct);
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(request.Headers.Authorization?.Parameter == "tok" ? [1, 2] : []),
            };
        });
        var played = new List<byte[]>();
        // The base URL and token are delegates read per request; the last argument is a 200 ms
        // limit.
        var voice = new ServerClipVoice(new HttpClient(handler), () => new Uri("http://127.0.0.1:5080/"), () => "tok",
            (mp3, _) => { played.Add(mp3); return Task.CompletedTask; }, TimeSpan.FromMilliseconds(200));

        await voice.SpeakAsync(Phrase(21), default);
        Assert.Equal([1, 2], played.Single());
        // Both the cache key and the text are percent-encoded into the query: each | becomes %7C,
        // ú becomes %C3%BA and spaces become %20.
        Assert.Equal("http://127.0.0.1:5080/voice/clip?key=es-AR%7Cstandard%7CSpoken%7C21.00&text=Recibiste%20veinti%C3%BAn%20pesos.",
            handler.Last!.RequestUri!.AbsoluteUri);

        // A phrase built by hand whose text and key are both "slow", so the request hits the
        // handler's delay.
        var slow = new AnnouncementPhrase("slow", "slow");
        // The 5-second delay passes the 200 ms limit, and FetchAsync reports TimeoutException
        // rather than a cancellation.
        await Assert.ThrowsAsync<TimeoutException>(() => voice.FetchAsync(slow, default));
        var local = new RecordingVoice();
        // FallbackVoice catches the timeout and passes the phrase to the local voice, which
        // records its text.
        await new FallbackVoice(voice, local).SpeakAsync(slow, default);
        Assert.Equal(["slow"], local.Said);
    }

    [Fact]
    public async Task Downloader_fetches_a_pack_and_replaces_one_on_disk_only_after_beforeReplace()
    {
        var served = File.ReadAllBytes(WritePack("served.zip", [9]));
        var status = HttpStatusCode.OK;
        // The lambda reads status on each request, so each step below changes the reply; non-OK
        // replies carry no content.
        var handler = new Handler((request, _) => Task.FromResult(status == HttpStatusCode.OK
            ? new HttpResponseMessage(status) { Content = new ByteArrayContent(served) }
            : new HttpResponseMessage(status)));
        var voices = Path.Combine(_dir, "voices");
        var replaced = 0;
        // The callback runs before the file is replaced, and its assertion proves the old one-byte
        // file is still in place at that moment.
        var downloader = new VoicePackDownloader(new HttpClient(handler), new Uri("http://127.0.0.1:5080/packs/"), voices, null, () =>
        {
            replaced++;
            Assert.Equal([1], File.ReadAllBytes(Path.Combine(voices, "es-AR-standard.zip"))); // still the old one
        });

        status = HttpStatusCode.NotFound;
        // A 404 with nothing on disk gives null.
        Assert.Null(await downloader.EnsureAsync("es-AR-standard", default));

        Directory.CreateDirectory(voices);
        var path = Path.Combine(voices, "es-AR-standard.zip");
        // A one-byte file on disk makes the next request conditional.
        File.WriteAllBytes(path, [1]);
        status = HttpStatusCode.NotModified;
        // A 304 keeps the local file and returns its path; the request carried If-Modified-Since,
        // and the replace callback was not called.
        Assert.Equal(path, await downloader.EnsureAsync("es-AR-standard", default));
        Assert.NotNull(handler.Last!.Headers.IfModifiedSince);
        Assert.Equal(0, replaced);

        status = HttpStatusCode.OK;
        var progress = new List<(long, long)>();
        // Progress reports (done, total), and the last report covers the whole body.
        Assert.Equal(path, await downloader.EnsureAsync("es-AR-standard", default, (done, total) => progress.Add((done, total))));
        // The request URL is the base address, then the pack name, then ".zip".
        Assert.Equal("http://127.0.0.1:5080/packs/es-AR-standard.zip", handler.Last!.RequestUri!.AbsoluteUri);
        Assert.Equal(1, replaced);
        Assert.Equal((served.Length, served.Length), progress[^1]);
        using var pack = VoicePack.Open(path);
        Assert.Equal(2, pack.Count);
    }

    /// <summary>
    /// Keeps the latest request for later assertions and leaves the reply to the test's delegate.
    /// </summary>
    private sealed class Handler(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer) : HttpMessageHandler
    {
        public HttpRequestMessage? Last { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Last = request;
            return answer(request, ct);
        }
    }
}
