/*
 * Runs a console tool with two commands. "say" turns an amount into an ARS phrase in the chosen
 * language. "listen" pairs this machine with a server and streams announcements through a console
 * voice until Ctrl+C. Exit code 0 means success, 1 a refused amount or pairing, and 2 bad
 * arguments.
 */
using System.Globalization;
using ZalsaRia.ClientCore;
using ZalsaRia.Speech;

// say AMOUNT [es|zh|ko]: the phrase and its cache key.
// listen SERVER CODE [es|zh|ko]: pairs, then writes each announcement until Ctrl+C.
return args switch
{
    ["say", var raw, ..] => Say(raw, AnnouncementLanguages.Parse(args.ElementAtOrDefault(2))),
    ["listen", var server, var code, ..] =>
        await ListenAsync(new Uri(server), code, AnnouncementLanguages.Parse(args.ElementAtOrDefault(3))),
    _ => Usage(),
};

static int Say(string raw, AnnouncementLanguage language)
{
    // The invariant culture makes "1,234.5" read as 1234.5 on any locale; failing either the parse
    // or TryCreate prints the refusal.
    if (!decimal.TryParse(raw, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)
        || !AnnouncementPhrase.TryCreate(amount, "ARS", VerbalizerOptions.Default with { Language = language },
            out var phrase))
    {
        Console.WriteLine($"{raw}: not an amount ZalsaRia speaks");
        return 1;
    }
    Console.WriteLine(phrase.Text);
    Console.WriteLine(phrase.CacheKey);
    return 0;
}

static async Task<int> ListenAsync(Uri server, string code, AnnouncementLanguage language)
{
    using var http = new HttpClient();
    // A null paired result means refusal, and failure then holds the reason to print.
    var (paired, failure) = await DevicePairing.PairAsync(http, server, code, Environment.MachineName);
    if (paired is null)
    {
        Console.WriteLine($"pairing refused: {failure}");
        return 1;
    }

    // Await-using disposes in reverse order, so the client is disposed before the queue it feeds.
    await using var queue = new AnnouncementQueue(() => new ConsoleVoice());
    await using var client = new ZalsaRiaClient(new ZalsaRiaClientOptions
    {
        ServerUrl = server,
        AccessTokenProvider = () => Task.FromResult<string?>(paired.Token),
        Verbalizer = VerbalizerOptions.Default with { Language = language },
    }, new InMemoryClientStateStore(), queue);
    client.StateChanged += s => Console.WriteLine($"state: {s}");
    client.EventHandled += e => Console.WriteLine(
        $"event {e.Announcement.Sequence}: {e.Announcement.Amount.ToString(CultureInfo.InvariantCulture)} {e.Announcement.Currency} ({e.Announcement.Channel}) -> {e.Outcome}");

    using var stop = new CancellationTokenSource();
    // Setting Cancel keeps the process alive, so the delay ends through the token and the usings
    // still dispose.
    Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
    await client.StartAsync();
    // The infinite delay only ends through stop, and its cancellation exception is swallowed so
    // listen returns 0.
    try { await Task.Delay(Timeout.Infinite, stop.Token); }
    catch (OperationCanceledException) { }
    return 0;
}

static int Usage()
{
    Console.WriteLine("usage: say AMOUNT [es|zh|ko] | listen SERVER CODE [es|zh|ko]");
    return 2;
}

/// <summary>A voice that writes each phrase on a line of its own.</summary>
sealed class ConsoleVoice : IVoice
{
    public string Name => "console";

    /// <summary>
    /// Writes synchronously and returns an already-completed task.
    /// </summary>
    public Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        Console.WriteLine(phrase.Text);
        return Task.CompletedTask;
    }
}
